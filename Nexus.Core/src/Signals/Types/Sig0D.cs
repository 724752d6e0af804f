/*
 * Single untimed value of any type T, tagged sig0D.
 */
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig0D<T> : ISigD<T>
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        /// <summary>
        /// Only stored; nothing here rounds Value by it.
        /// </summary>
        public byte PrecisionsDigits { get; set; }
        public SignalType TypeName => SignalType.sig0D;
        public T Value { get; set; }
        
        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // Always true for a non-nullable value type T, e.g. an int 0; only a null reference or
            // an empty Nullable fails.
            return this.Value != null;
        }
    }
}
