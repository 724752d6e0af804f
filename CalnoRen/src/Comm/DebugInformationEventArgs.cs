using System;

namespace CalnoRen.Comm
{
    /// <summary>
    /// EventArgs for debug information events.
    /// </summary>
    public class DebugInformationEventArgs : EventArgs
    {
        string text;

        /// <summary>
        /// Initializes a new instance of the DebugInformationEventArgs class.
        /// </summary>
        public DebugInformationEventArgs(string text)
        {
            // The text is stored as given, including null; nothing here copies or checks it.
            this.text = text;
        }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public string Text
        {
            get
            {
                // Read-only, so every handler of one event sees the same text.
                return this.text;
            }
        }
    }
}
