using System;
using System.Collections.Generic;

using CalnoRen.Devices;

namespace CalnoRen
{
    /// <summary>
    /// MethodScript class to load unknown methods
    /// </summary>
    public class RawMethodScript : MethodScript
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RawMethodScript"/> class.
        /// </summary>
        /// <param name="capabilities">Device capabilities</param>
        /// <param name="methodScript">A string containing the MethodScript</param>
        public RawMethodScript(MethodScriptDeviceCapabilities capabilities, string methodScript) : base(capabilities) 
        {
            // The text is kept as given and sent unchanged by ToString. RebuildScript is the only
            // place that rewrites it.
            MethodScript = methodScript;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RawMethodScript"/> class.
        /// </summary>
        /// <param name="capabilities">Device capabilities</param>
        /// <param name="methodScript">A string containing the MethodScript</param>
        /// <param name="forEditor">True to prepare this for script editor</param>
        public RawMethodScript(MethodScriptDeviceCapabilities capabilities, string methodScript, bool forEditor) : base(capabilities, forEditor)
        {
            MethodScript = methodScript;
        }

        /// <summary>
        /// Returns the current MethodScript
        /// </summary>
        public string MethodScript { get; private set; }

        /// <summary>
        /// Returns False. Applying a RawMethodScript method is not supported.
        /// </summary>
        public override bool SaveToDeviceEnabled => false;

        /// <summary>
        /// Gets the text of the method script, ready to send to the device.
        /// </summary>
        public override string ToString()
        {
            return MethodScript;
        }

        /// <summary>
        /// Not supported by this class
        /// </summary>
        protected override void SetEquilabration()
        {
            // Raw scripts are never assembled from parts, so every builder step throws instead of
            // adding lines.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this class
        /// </summary>
        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this class
        /// </summary>
        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this class
        /// </summary>
        protected override string[] MeasureExtraVariable(out List<ScriptLine> scriptLines)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Not supported by this class
        /// </summary>
        protected override void SetMethodLoop()
        {
            throw new NotImplementedException();
        }


        /// <summary>
        /// Rebuilds the MethodScript from all the available script lines
        /// </summary>
        public override void RebuildScript()
        {
            // Each branch fires only when the script starts with the other mode's start marker, so
            // repeated rebuilds in the same mode leave the text as it is. A script that starts
            // with neither marker is never changed.
            if (SaveToNVM && MethodScript.StartsWith("send_string \"#SM;I\\n\""))
            {
                // Replace swaps every occurrence of the marker text, not only the leading one. The
                // direct-run start marker ends in an escaped newline, while the stored start
                // marker has none.
                MethodScript = MethodScript.Replace("send_string \"#SM;I\\n\"", "send_string \"#L;O\"");
                // Appending the end marker keeps the switch reversible. The other branch removes
                // exactly this newline-prefixed text.
                MethodScript += "\nsend_string \"#R;O\\n\"";
            }
            else if (!SaveToNVM && MethodScript.StartsWith("send_string \"#L;O\""))
            {
                // Only the start marker is checked here. If the end marker is absent, the
                // following Replace simply finds nothing to remove.
                MethodScript = MethodScript.Replace("send_string \"#L;O\"", "send_string \"#SM;I\\n\"");
                MethodScript = MethodScript.Replace("\nsend_string \"#R;O\\n\"", String.Empty);
            }
        }
    }
}
