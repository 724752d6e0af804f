/*
 * Series of timestamped entries of any type, tagged Notes, with no precision field.
 */
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class SigNotes<T> : ISigDts<T>
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public SignalType TypeName => SignalType.Notes;
        /// <summary>
        /// T is unconstrained, so notes can hold any payload type.
        /// </summary>
        public List<ISigDt<T>> Value { get; set; }
        
        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // An empty list is invalid; a null list makes Any throw.
            return Value.Any();
        }
    }
}
