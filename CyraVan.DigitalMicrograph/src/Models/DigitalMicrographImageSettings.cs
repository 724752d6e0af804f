/*
 * Holds per-image trim percentages, a data type byte and a colour table that serialize to JSON
 * with Newtonsoft. As an IExtendedData, DeSerialize fills the current instance and returns it
 * instead of creating a new one.
 */
using Newtonsoft.Json;
using Nexus.Core.Signals;
namespace CyraVan.DigitalMicrograph.Models
{
    public class DigitalMicrographImageSettings : IExtendedData
    {

        public double? EstimatedMaxTrimPercentage { get; set; }

        public double? EstimatedMinTrimPercentage { get; set; }

        public byte DataType { get; set; }

        public byte[]? CLUT { get; set; }
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Copies only the two trim percentages, so DataType and CLUT keep their values. Empty
        /// input or a null result leaves the object unchanged.
        /// </summary>
        public IExtendedData DeSerialize(string json)
        {
            if (!string.IsNullOrEmpty(json))
            {
                var settings = JsonConvert.DeserializeObject<DigitalMicrographImageSettings>(json);
                if (settings != null)
                {
                    this.EstimatedMinTrimPercentage = settings.EstimatedMinTrimPercentage;
                    this.EstimatedMaxTrimPercentage = settings.EstimatedMaxTrimPercentage;
                }
            }
            return this;
        }
    }
}
