/*
 * Gives amperometric detection a corrosion identity by overriding only its display name, short
 * name and method ID.
 */
namespace CalnoRen.CorrosionTechniques
{
    public class Potentiostatic : CalnoRen.Techniques.AmperometricDetection
    {
        public const string Name = "Potentiostatic";
        public const string ShortName = "PS";
        public const string MethodID = "ps";

        public override string ToString()
        {
            return "Potentiostatic";
        }

        public override string ToShortString()
        {
            return "PS";
        }
        /// <summary>
        /// Must stay equal to the MethodID constant, which is a separate literal.
        /// </summary>
        public override string GetMethodID()
        {
            return "ps";
        }
    }
}
