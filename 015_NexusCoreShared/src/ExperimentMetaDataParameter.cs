using System;

namespace Nexus.Core.Shared
{
    /// <summary>
    /// One named metadata value of a dataset, with the type its text stands for.
    /// </summary>
    public class ExperimentMetaDataParameter
    {
        public Guid RefExperimentDataId { get; set; }
        public string ParameterName { get; set; }
        public Type ParameterType { get; set; }
        public string Value { get; set; }
    }
}
