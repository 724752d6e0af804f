/*
 * Single value of any type T with a timestamp, tagged sig0Dt.
 */
using System;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig0Dt<T> : ISigDt<T>
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public byte PrecisionsDigits { get; set; }
        public SignalType TypeName => SignalType.sig0Dt;
        /// <summary>
        /// Kept exactly as assigned; no Kind or time zone conversion happens here.
        /// </summary>
        public DateTime Time { get; set; }
        public T Value { get; set; }
        
        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // Always true for a non-nullable value type T; only null fails.
            return this.Value != null;
        }
    }
}
