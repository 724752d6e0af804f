/*
 * Series of timestamped values whose type derives from Signal2DType, tagged sig2Dts.
 */
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig2Dts<T> : ISigDts<T> where T : Signal2DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public SignalType TypeName => SignalType.sig2Dts;
        /// <summary>
        /// ExperimentSignal.CacheRefs reads each entry's Value.CacheName, so a null entry makes
        /// that property throw.
        /// </summary>
        public List<ISigDt<T>> Value { get; set; }

        public string GetGenericType()
        {
            return typeof(T).Name;
        }

        public bool IsValidSignal()
        {
            // An empty list is invalid; a null list throws.
            return Value.Any();
        }
    }
}
