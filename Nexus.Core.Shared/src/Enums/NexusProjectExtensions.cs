/*
 * Lists project file kinds, with each file extension held in its Description attribute.
 */
using System.ComponentModel;

namespace Nexus.Core.Shared.Enums
{
    public enum NexusProjectExtensions
    {
        [Description(".isg")]
        Isg,
        [Description(".isgpack")]
        IsgPack,
    }
}
