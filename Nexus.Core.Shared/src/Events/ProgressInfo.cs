/*
 * Event arguments carrying a progress value and an info text; as a byte, Progress ranges from 0 to
 * 255.
 */
using System;

namespace Nexus.Core.Shared.Events
{
    public class ProgressInfo : EventArgs
    {
        public ProgressInfo(byte progress, string info)
        {
            Progress = progress;
            Info = info;
        }

        public byte Progress { get; set; }
        public string Info { get; set; }
    }
}
