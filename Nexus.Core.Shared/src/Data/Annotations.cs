/*
 * Holds one annotation's name, value and unit, and builds the text shown for it.
 */
using Nexus.Core.Shared.ViewersSettings.ImageViewer;
using System;
using System.Text;

namespace Nexus.Core.Shared.Data
{
    public class Annotations
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool ShowName { get; set; }
        public string Value { get; set; }
        public string UnitOfMeasurement { get; set; }

        private string _unknownValue = "N/A";
        public string TopOrBottomMarginValue { get; set; }

        public string Display()
        {
            var sb = new StringBuilder();
            if (ShowName)
                sb.Append(Name).Append(" ");

            // When both Value and UnitOfMeasurement equal "N/A", a single "N/A" is written instead
            // of "N/A N/A"; a name added through ShowName still comes first. With Name "Depth",
            // ShowName true, Value "12" and unit "um", the result is "Depth 12 um".
            if (Value == _unknownValue && UnitOfMeasurement == _unknownValue)
                sb.Append(_unknownValue);
            else
            {
                sb.Append(Value).Append(" ");
                sb.Append(UnitOfMeasurement);
            }
            return sb.ToString();
        }
    }
}
