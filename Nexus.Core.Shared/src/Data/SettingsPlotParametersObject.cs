using Nexus.Core.Signals;
using System;
using System.Text;

namespace Nexus.Core.Shared.Data
{
    public class SettingsPlotParametersObject
    {
        public SettingsPlotParametersObject()
        {
        }

        //Signal-specific id
        public Guid Id { get; set; }

        /// <summary>
        /// Signal active state.
        /// </summary>
        public bool Checked { get; set; }

        /// <summary>
        /// Signal line color.
        /// </summary>
        public string Color { get; set; }

        /// <summary>
        /// Signal name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Signal unit of measurement which is later shown as part of the signal's name in the legend.
        /// </summary>
        public string UnitOfMeasurement { get; set; }

        /// <summary>
        /// Flag indicating if the signal should be hidden.
        /// </summary>
        public bool Hide { get; set; }

        /// <summary>
        /// Signal ExperimentSignal type
        /// </summary>
        public ExperimentSignal Data { get; set; }

        /// <summary>
        /// Shallow copy: Data points to the same ExperimentSignal instance as the source.
        /// </summary>
        public SettingsPlotParametersObject Copy()
        {
            return new SettingsPlotParametersObject()
            {
                Id = Id,
                Checked = Checked,
                Color = Color,
                Name = Name,
                UnitOfMeasurement = UnitOfMeasurement,
                Hide = Hide,
                Data = Data,
            };
        }

        /// <summary>
        /// Builds a legend label of about 30 characters. For example, Name "Temperature" and unit
        /// "°C" give "Temperature (°C)".
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            if (!string.IsNullOrEmpty(Name))
            {
                result.Append(Name);
            }
            if (!string.IsNullOrEmpty(UnitOfMeasurement))
            {
                string uom = "(" + UnitOfMeasurement + ")";
                // If the length reaches 30, the name is cut to 30 minus the "(unit)" length minus
                // 4 and "..." is added. With "(mV)", 22 name characters remain.
                if (result.Length + uom.Length >= 30)
                {
                    var res = result.ToString().Trim();
                    result.Clear();
                    result.Append(res.Substring(0, 30 - uom.Length - 4));
                    result.Append("...");
                }
                result.Append(' ');
                result.Append(uom);
            }
            // Any label of 31 characters or more is cut to its first 28.
            if (result.Length >= 31)
            {
                var res = result.ToString();
                result.Clear();
                result.Append(res.Substring(0, 28));
            }
            return result.ToString();
        }

        /// <summary>
        /// Copies only Name, Data and Color. Id, Checked, UnitOfMeasurement and Hide keep their
        /// current values.
        /// </summary>
        public void Update(SettingsPlotParametersObject newObj)
        {
            Name = newObj.Name;
            Data = newObj.Data;
            Color = newObj.Color;
        }
    }
}
