namespace CyraVan.MmiParser
{
    internal partial class MmiParser
    {
        /// <summary>
        /// Unit given to a column whose header names no known quantity (the placeholder the shared
        /// model uses).
        /// </summary>
        private readonly string _unknownValue = "N/A";
    }
}
