/*
 * Timestamped value whose type derives from Signal3DType, tagged sig3Dt.
 */
using System;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig3Dt<T> : ISigDt<T> where T : Signal3DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        /// <summary>
        /// The enum has no untimed 3D tag, so this and sig3Dts are the only 3D ones.
        /// </summary>
        public SignalType TypeName => SignalType.sig3Dt;
        public DateTime Time { get; set; }
        public T Value { get; set; }

        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // Only checks for null; a default Time passes.
            return this.Value != null;
        }
    }
}
