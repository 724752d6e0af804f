/*
 * Untimed value whose type must derive from Signal1DType, tagged sig1D.
 */
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig1D<T> : ISigD<T> where T : Signal1DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public SignalType TypeName => SignalType.sig1D;
        public T Value { get; set; }

        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // A null Value is the only invalid state; the object's contents are not checked.
            return this.Value != null;
        }
    }
}
