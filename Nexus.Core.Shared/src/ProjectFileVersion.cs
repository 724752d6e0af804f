/*
 * Project file version, with only v1 defined, and whether a project is saved as split files or as
 * one file.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared
{
    public enum ProjectFileVersion
    {
        v1 = 1,
    }

    public enum ProjectSaveType
    {
        [Description("Split Files (Faster)")]
        SplitFiles = 0,
        [Description("All in One")]
        AllInOne = 1, 
    }
}
