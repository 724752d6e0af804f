/*
 * Gives open circuit potentiometry a corrosion identity by overriding only its display name, short
 * name and method ID.
 */
namespace CalnoRen.CorrosionTechniques
{
    public class CorrosionPotential : CalnoRen.Techniques.OpenCircuitPotentiometry
    {
        public const string Name = "Corrosion Potential";
        public const string ShortName = "CPOT";
        public const string MethodID = "cpot";

        public override string ToString()
        {
            return "Corrosion Potential";
        }

        public override string ToShortString()
        {
            return "CPOT";
        }
        /// <summary>
        /// Repeats the MethodID constant as a separate literal, so both must be changed together.
        /// </summary>
        public override string GetMethodID()
        {
            return "cpot";
        }
    }
}
