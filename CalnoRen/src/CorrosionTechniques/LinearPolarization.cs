/*
 * Gives linear sweep a corrosion identity by overriding only its display name, short name and
 * method ID.
 */
namespace CalnoRen.CorrosionTechniques
{
    public class LinearPolarization : CalnoRen.Techniques.LinearSweep
    {
        public const string Name = "Linear Polarization";
        public const string ShortName = "LP";
        public const string MethodID = "lp";

        public override string ToString()
        {
            return "Linear Polarization";
        }

        public override string ToShortString()
        {
            return "LP";
        }
        /// <summary>
        /// Must stay equal to the MethodID constant, which is a separate literal.
        /// </summary>
        public override string GetMethodID()
        {
            return "lp";
        }
    }
}
