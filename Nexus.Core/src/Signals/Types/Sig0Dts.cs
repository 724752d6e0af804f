/*
 * Time series of arbitrary values, held as a list of ISigDt entries and tagged sig0Dts.
 */
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig0Dts<T> : ISigDts<T>
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public byte PrecisionsDigits { get; set; }
        public SignalType TypeName => SignalType.sig0Dts;
        /// <summary>
        /// This class does not sort or deduplicate entries by Time.
        /// </summary>
        public List<ISigDt<T>> Value { get; set; }
        
        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // An empty list is invalid; a null list makes Any throw ArgumentNullException instead
            // of returning false.
            return Value.Any();
        }
    }
}
