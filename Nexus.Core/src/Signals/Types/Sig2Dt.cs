/*
 * Timestamped value whose type derives from Signal2DType, tagged sig2Dt.
 */
using System;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig2Dt<T> : ISigDt<T> where T : Signal2DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        /// <summary>
        /// ExperimentSignal.CacheRefs relies on this tag to cast to Sig2Dt&lt;Generic2DImage&gt;.
        /// </summary>
        public SignalType TypeName => SignalType.sig2Dt;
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
