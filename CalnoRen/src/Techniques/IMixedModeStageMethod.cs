using System.IO;

namespace CalnoRen.Techniques
{
    /// <summary>
    /// A standard Method, but additionally is able to serialize/deserialize some properties of a mixed mode stage definition.
    /// 
    /// It is functionally like an IMethod, however the serialization of those methods happens on a different level.
    /// </summary>
    public interface IMixedModeStageMethod
    {
        /// <summary>
        /// Only the technique specific part is written here; the stage wrapper handles the rest.
        /// </summary>
        void SerializeTechniqueSpecific(TextWriter tw);

        /// <summary>
        /// Takes raw text rather than a reader, so the caller must extract this stage's contents
        /// first.
        /// </summary>
        void DeSerializeTechniqueSpecific(string contents);

        bool VsPrevEI { get; set; }
    }

}
