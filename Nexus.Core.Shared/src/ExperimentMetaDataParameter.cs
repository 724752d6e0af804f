using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// One named metadata value of a dataset, with the type its value stands for (text, or a parser's own value such as a list of notes).
    /// </summary>
    public class ExperimentMetaDataParameter
    {
        public Guid RefExperimentDataId { get; set; }
        public string ParameterName { get; set; }
        public Type ParameterType { get; set; }
        public dynamic Value { get; set; }
        public Guid? RefExperimentGroupId { get; set; }
    }
}
