/*
 * Extended data for Python result images, stored as JSON text: Serialize writes this object with
 * Json.NET, and DeSerialize parses only non-empty input and then returns the current instance.
 */
using Newtonsoft.Json;
using Nexus.Core.Signals;
using Nexus.Core.Shared.Interfaces.Plugins;

namespace CyraVan.PythonResultParser.Models;
public class PythonResultImageSettings : IExtendedData
{
    public string Serialize()
    {
        return JsonConvert.SerializeObject(this);
    }

    public IExtendedData DeSerialize(string json)
    {
        if (!string.IsNullOrEmpty(json))
        {
            var deserializedObject = JsonConvert.DeserializeObject<PythonResultImageSettings>(json);
        }

        return this;
    }
}
