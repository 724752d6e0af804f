/*
 * Gives cyclic voltammetry a corrosion identity by overriding only its display name, short name
 * and method ID.
 */
namespace CalnoRen.CorrosionTechniques
{
    public class CyclicPolarization : CalnoRen.Techniques.CyclicVoltammetry
    {
        public const string Name = "Cyclic Polarization";
        public const string ShortName = "CP";
        public const string MethodID = "cp";

        /// <summary>
        /// Returns the same text as the Name constant, but as its own literal rather than a
        /// reference to it.
        /// </summary>
        public override string ToString()
        {
            return "Cyclic Polarization";
        }

        public override string ToShortString()
        {
            return "CP";
        }
        public override string GetMethodID()
        {
            return "cp";
        }
    }
}
