/*
 * Holds one error reported against a technique: its message text, the technique parameter it
 * concerns, and whether it is fatal. It is a mutable record whose properties read and write
 * private fields.
 */
using System.Diagnostics;

namespace CalnoRen.Techniques
{
    public class MethodError
    {
        /// <summary>
        /// Never-browsable backing fields keep the debugger view to the properties alone.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string message;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool isFatal;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private enumTechniqueParameter parameter;

        /// <summary>
        /// By default an error is fatal and tied to no parameter (None).
        /// </summary>
        public MethodError(string message, enumTechniqueParameter parameter = enumTechniqueParameter.None, bool isFatal = true)
        {
            this.Message = message;
            this.Parameter = parameter;
            this.IsFatal = isFatal;
        }

        public string Message
        {
            get
            {
                return message;
            }
            set
            {
                message = value;
            }
        }

        public bool IsFatal
        {
            get
            {
                return isFatal;
            }
            set
            {
                isFatal = value;
            }
        }

        public enumTechniqueParameter Parameter
        {
            get
            {
                return parameter;
            }
            set
            {
                parameter = value;
            }
        }

        /// <summary>
        /// Only Message is returned, so Parameter and IsFatal never appear in the text.
        /// </summary>
        public override string ToString()
        {
            return this.Message;
        }
    }
}
