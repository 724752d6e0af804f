/*
 * Reuses potentiometry as a galvanostatic technique and adds a device family value when the method
 * is encoded, besides overriding the name strings.
 */
namespace CalnoRen.CorrosionTechniques
{
    public class Galvanostatic : CalnoRen.Techniques.Potentiometry
    {
        public const string Name = "Galvanostatic";
        public const string ShortName = "GS";
        public const string MethodID = "gs";

        protected override void ToHex1(EncodedMethodV1 m)
        {
            // The base encoding runs first, and then DeviceFamily is set to 10 on the same encoded
            // method object.
            base.ToHex1(m);
            m.SetInt8("DeviceFamily", 10);
        }

        public override string ToString()
        {
            return "Galvanostatic";
        }

        public override string ToShortString()
        {
            return "GS";
        }

        public override string GetMethodID()
        {
            return "gs";
        }
    }
}
