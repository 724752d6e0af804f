using System;
using System.Threading.Tasks;

namespace Nexus.Services
{
    /// <summary>
    /// The file or folder entry at the foot of an InsDropdown; OnClick receives the entry itself.
    /// </summary>
    public interface ISelectFileOrFolder
    {
        SelectorType Type { get; }
        Func<ISelectFileOrFolder, Task>? OnClick { get; }
    }
}
