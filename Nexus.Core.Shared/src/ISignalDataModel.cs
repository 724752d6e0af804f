/*
 * Contract for a signal entry with an id, a label and a type string.
 */
using System;

namespace Nexus.Core.Shared
{
    public interface ISignalDataModel
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public string Type { get; set; }
    }

}
