/*
 * Untimed value whose type derives from Signal2DType, such as Generic2DImage, tagged sig2D.
 */
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig2D<T> : ISigD<T> where T : Signal2DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public SignalType TypeName => SignalType.sig2D;
        public T Value { get; set; }

        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // Only a null Value fails; the image size and bytes are not checked.
            return this.Value != null;
        }
    }
}
