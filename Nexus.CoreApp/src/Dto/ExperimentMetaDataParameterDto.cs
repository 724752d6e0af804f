using System;

namespace Nexus.Core.Dto
{
    /// <summary>
    /// ExperimentMetaDataParameter as stored in a project file (System.Text.Json): the parameter
    /// type is kept as its type name, since a Type cannot be serialized.
    /// </summary>
    public class ExperimentMetaDataParameterDto
    {
        public Guid RefExperimentDataId { get; set; }
        public string ParameterName { get; set; }
        public string ParameterType { get; set; }
        public object Value { get; set; }
    }
}
