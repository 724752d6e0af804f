/*
 * Holds an optional display-level range for a Velox image and converts it to and from JSON.
 */
using Nexus.Core.Signals;
using Newtonsoft.Json;

namespace CyraVan.VeloxParser.Models;
public class VeloxImageSettings : IExtendedData {
    public double? DisplayLevelsRangeBegin { get; set; }
    public double? DisplayLevelsRangeEnd { get; set; }

    public string Serialize() {
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Fills this instance from the JSON and returns it. Null, empty or "null" input keeps the
    /// current values, but a field absent from the JSON resets that end to null.
    /// </summary>
    public IExtendedData DeSerialize(string json) {
        if (!string.IsNullOrEmpty(json)) {
            var settings = JsonConvert.DeserializeObject<VeloxImageSettings>(json);
            if (settings != null) {
                this.DisplayLevelsRangeBegin = settings.DisplayLevelsRangeBegin;
                this.DisplayLevelsRangeEnd = settings.DisplayLevelsRangeEnd;
            }
        }
        return this;
    }
}
