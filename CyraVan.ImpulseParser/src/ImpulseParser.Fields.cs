namespace CyraVan.ImpulseParser
{
    internal partial class ImpulseParser
    {
        /// <summary>
        /// Unit given to a column whose header names none (the placeholder the shared model uses).
        /// </summary>
        private readonly string _unknownValue = "N/A";
    }
}
