/*
 * Series of timestamped values whose type derives from Signal3DType, tagged sig3Dts.
 */
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Signals.Types
{
    public class Sig3Dts<T> : ISigDts<T> where T : Signal3DType
    {
        public System.Guid Id { get; set; }
        public System.Guid PluginId { get; set; }
        public SignalType TypeName => SignalType.sig3Dts;
        /// <summary>
        /// Entries may be any ISigDt&lt;T&gt; implementation; the constraint only fixes T.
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
