/*
 * Holds the file name and destination folder shared by the export parameter types.
 */
namespace Nexus.Core.Shared.Export
{
    public class ExportParametersBase
    {
        public string FileName { get; set; }
        public string FolderPath { get; set; }
    }
}
