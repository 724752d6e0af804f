// Another version of ClientConnection's SetCommModeAsync.
// Left out of the build: ClientConnection.ReadingAndParsing.cs holds the built one.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
    public partial class ClientConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// Each mode sends at most one character through cqj, and the await holds the caller until
        /// that call's task completes.
        /// </summary>
        internal async Task SetCommModeAsync(CommMode mode)
        {
            CommMode currentMode = mode;
            switch (currentMode)
            {
                case CommMode.MODE_DEBUG:
                    // Debug mode is sent only when the instrument's supported command list holds
                    // the looked-up entry; otherwise the case ends without sending anything and
                    // without an error.
                    if (Capabilities.SupportedCommands.Contains(StringTable.awe(-932514461)))
                    {
                        await cqj('D');
                    }
                    break;
                case CommMode.MODE_NORMAL:
                    await cqj('j');
                    break;
                case CommMode.MODE_FAST:
                    await cqj('J');
                    break;
                default:
                    // Any value outside the three handled modes, such as a cast integer, throws
                    // instead of being ignored.
                    throw new ArgumentOutOfRangeException(StringTable.awe(-932514814));
            }
        }
    }
}
