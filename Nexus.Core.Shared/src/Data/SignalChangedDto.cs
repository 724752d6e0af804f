/*
 * Describes a change to a signal: its id, signal type, kind of change and a millisecond shift
 * value.
 */
using Nexus.Core.Signals.Types;
using System;

namespace Nexus.Core.Shared.Data
{
    public class SignalChangedDto
    {
        public Guid Id { get; set; }
        public SignalType InternalType { get; set; }
        public ActionOnDataChangedType ActionType { get; set; }
        public double ShiftedValueMs { get; set; }
    }
}
