/*
 * Makes this settings object exchangeable as JSON through Newtonsoft.Json: Serialize writes it
 * out, and DeSerialize accepts a string and returns the instance it was called on.
 */
using Nexus.Core.Signals;
using Newtonsoft.Json;

namespace CyraVan.DigitalMicrograph.Models;

public class TiaImageSettings : IExtendedData
{
    public string Serialize()
    {
        return JsonConvert.SerializeObject(this);
    }

    public IExtendedData DeSerialize(string json)
    {            
        if (!string.IsNullOrEmpty(json))
        {
            JsonConvert.DeserializeObject<TiaImageSettings>(json);
        }
                
        return this;
    }
}
