using System;
using CalnoRen.Devices;
using static CalnoRen.Devices.MethodScriptDeviceCapabilities;

namespace CalnoRen
{
    public partial class CustomMethodScript : MethodScript
    {
        /// <summary>An empty script for the instrument; lines are added by the caller.</summary>
        internal CustomMethodScript(MethodScriptDeviceCapabilities capabilities) : base(capabilities)
        {
        }

        /// <summary>A script made of the given lines.</summary>
        public CustomMethodScript(System.Collections.Generic.IEnumerable<ScriptLine> lines, MethodScriptDeviceCapabilities capabilities) : base(lines, capabilities)
        {
        }

        protected override void SetCell(bool cellOn, float value = float.NaN, bool vsOCP = false)
        {
            // The potential line comes before the cell-on line, so the cell switches on at that
            // potential; switching off ignores the value.
            if (cellOn)
            {
                Builder.Add(new ScriptLine(MSCommands.SetCellPotential, ConvertValue(value, 0), _indentation));
                Builder.Add(new ScriptLine(MSCommands.SetCellOn, _indentation));
            }
            else
            {
                Builder.Add(new ScriptLine(MSCommands.SetCellOff, _indentation));
            }
        }

        // A custom script is made of the lines given to it; it has no method whose loop,
        // extra variables, equilibration or ranges would be added.
        protected override void SetMethodLoop() { }

        protected override string[] MeasureExtraVariable(out System.Collections.Generic.List<ScriptLine> scriptLines)
        {
            scriptLines = new System.Collections.Generic.List<ScriptLine>();
            return new string[0];
        }

        protected override void SetEquilabration() { }

        protected override void SetInputRange(Ranging iRanging, RangingPotential eRanging, bool isPretreatment = false, bool isVsOCP = false) { }

        /// <summary>
        /// Merges two MethodScripts together.
        /// </summary>
        /// <param name="first">The method script to come first.</param>
        /// <param name="second">The method script go to second.</param>
        public static CustomMethodScript Merge(CustomMethodScript first, CustomMethodScript second)
        {
            // Each script loses its first and last line, e.g. 10 and 8 lines merge into 14. Both
            // scripts need at least two lines, or the copy length goes negative and Array.Copy
            // throws.
            ScriptLine[] lines = new ScriptLine[first.Builder.Count + (second.Builder.Count - 4)];
            ScriptLine[] firstLines = first.Builder.ToArray();
            ScriptLine[] secondLines = second.Builder.ToArray();

            //copy first script's lines first
            Array.Copy(firstLines, 1, lines, 0, firstLines.Length - 2);

            // The second script's lines start right after the first's copied lines.
            Array.Copy(secondLines, 1, lines, firstLines.Length - 2, (secondLines.Length - 2));

            // The merged script takes only the first script's capabilities.
            CustomMethodScript script = new CustomMethodScript(lines, first.Capabilities);
            return script;
        }
    }
}
