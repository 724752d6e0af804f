/*
 * Whether an ISelectFileOrFolder entry selects a file or a folder.
 */
namespace Nexus.Services
{
    public enum SelectorType
    {
        File,
        Folder,
    }
}
