/*
 * Holds a device serial's parts and joins them in the order id, year, batch letter and number.
 */
namespace CalnoRen.Comm
{
    public class DeviceSerial
    {
        public string DeviceId;
        public int Year;
        public int Batch;
        public int Number;
        public bool EISlicensed;

        /// <summary>
        /// Maps batch numbers counting from 1 to letters, so Batch 1 gives A and Batch 3 gives C.
        /// </summary>
        public virtual string BatchLetter => ((char)((int)'A' + (Batch - 1))).ToString();

        public virtual bool ContainsValidSerial()
        {
            // Batch and EISlicensed play no part in this check.
            return !string.IsNullOrEmpty(DeviceId) && Year > 0 && Number > 0;
        }

        public override string ToString()
        {
            string text = DeviceId;
            text += Year.ToString();
            text += BatchLetter;
            text += $"{Number}";
            return text;
        }
    }
}
