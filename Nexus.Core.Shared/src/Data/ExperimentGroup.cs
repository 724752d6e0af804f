using System;

namespace Nexus.Core.Shared.Data
{
    /// <summary>
    /// Group structure reference
    /// </summary>
    public class ExperimentGroup
    {
        /// <summary>
        /// Group unique identification
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Group name
        /// </summary>
        public string Name { get; set; }
    }
}
