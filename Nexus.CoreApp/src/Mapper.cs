/*
 * Converts dataset parameter metadata to the DTO written into a project file and back. Every field
 * is copied as is, except ParameterType, which is stored as its full type name.
 */
using System;
using Nexus.Core.Dto;
using Nexus.Core.Shared;

namespace Nexus.Core
{
    /// <summary>
    /// Maps dataset metadata to and from the form stored in a project file.
    /// </summary>
    public static class Mapper
    {
        public static ExperimentMetaDataParameterDto ToJson(ExperimentMetaDataParameter parameter)
        {
            return new ExperimentMetaDataParameterDto()
            {
                RefExperimentDataId = parameter.RefExperimentDataId,
                ParameterName = parameter.ParameterName,
                ParameterType = parameter.ParameterType?.FullName,
                Value = parameter.Value
            };
        }

        /// <summary>
        /// ParameterType comes back through Type.GetType on a name with no assembly part, which
        /// finds only types of the calling assembly or the core library and gives null otherwise. A
        /// null name stays null.
        /// </summary>
        public static ExperimentMetaDataParameter FromJson(ExperimentMetaDataParameterDto dto)
        {
            return new ExperimentMetaDataParameter()
            {
                RefExperimentDataId = dto.RefExperimentDataId,
                ParameterName = dto.ParameterName,
                ParameterType = dto.ParameterType == null ? null : Type.GetType(dto.ParameterType),
                Value = dto.Value
            };
        }
    }
}
