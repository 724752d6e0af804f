using System.Collections.Generic;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// Input parameters definition used by the GUI for rendering the inputs
    /// </summary>
    public class TechniqueParameter
    {
        /// <summary>
        /// The input parameter
        /// </summary>
        public enumTechniqueParameter Parameter;
        /// <summary>
        /// The name that will be displayed in the GUI
        /// </summary>
        public string Label;
        /// <summary>
        /// The unit that will be displayed next to the field.
        /// </summary>
        public string Unit;
        /// <summary>
        /// The lowest acceptable value.
        /// </summary>
        public string Min;
        /// <summary>
        /// The highest acceptable value.
        /// </summary>
        public string Max;
        /// <summary>
        /// The default value.
        /// </summary>
        public string DefaultValue;
        /// <summary>
        /// The expected variable type.
        /// </summary>
        public InputType DataType;
        /// <summary>
        /// A tooltip to display when the user hovers over the input.
        /// </summary>
        public string ToolTip;

        /// <summary>
        /// Leaves every string empty rather than null and marks parameter and type as None, so an
        /// unfilled entry reads without null checks.
        /// </summary>
        public TechniqueParameter()
        {
            Parameter = enumTechniqueParameter.None;
            Label = string.Empty;
            Unit = string.Empty;
            Min = string.Empty;
            Max = string.Empty;
            DefaultValue = string.Empty;
            DataType = InputType.None;
            ToolTip = string.Empty;
        }

        /// <summary>
        /// Stores the arguments unchecked; a null passed here stays null, unlike the default
        /// constructor. Min, Max and DefaultValue stay as text and are not parsed.
        /// </summary>
        public TechniqueParameter(enumTechniqueParameter parameter, string label, string unit,
            string min, string max, string defaultValue, InputType dataType, string toolTip)
        {
            Parameter = parameter;
            Label = label;
            Unit = unit;
            Min = min;
            Max = max;
            DefaultValue = defaultValue;
            DataType = dataType;
            ToolTip = toolTip;
        }
    }

    /// <summary>
    /// Collection that holds all the inputs of a particular technique
    /// </summary>
    public class TechniqueParameters
    {
        public List<TechniqueParameter> Inputs;

        /// <summary>
        /// Inputs starts as an empty list, so it is not null unless reassigned.
        /// </summary>
        public TechniqueParameters()
        {
            Inputs = new List<TechniqueParameter>();
        }
    }
}
