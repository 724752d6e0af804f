/*
 * Wraps one IGenericSignal with descriptive metadata and works out the cache file paths tied to it
 * when file caching is configured. Each assignment to Signal stores the value and then passes this
 * whole wrapper to DotNetFileDriver.ToFile. CacheName is built from the wrapped signal's Id.
 * CacheRefs looks inside 2D image signals to collect the cache name of each image.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nexus.Core.Config;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;
using Nexus.Core.SharedFileDriver;

namespace Nexus.Core.Signals
{
    public class ExperimentSignal
    {
        private IGenericSignal _signal;
        public string Note { get; set; }
        public string ParameterName { get; set; }
        public string UnitOfMeasurement { get; set; }
        public int? Index { get; set; }

        public IGenericSignal Signal
        {
            get 
            {
                return _signal; 
            }

            set
            {
                _signal = value;
                // Runs on every set, including a null value or the same signal assigned again.
                DotNetFileDriver.ToFile(this);
            }
        } 

        /// <summary>
        /// Empty string unless CacheType is File; otherwise CachePath joined with the Id as 32 hex
        /// digits without hyphens (format "N") plus SignalCacheFileExtension. In the File case,
        /// reading this with a null Signal throws.
        /// </summary>
        public string CacheName => SignalsConfig.Instance.CacheType != CacheType.File ? "" : Path.Combine(SignalsConfig.Instance.CachePath, Signal.Id.ToString("N") + SignalsConfig.Instance.SignalCacheFileExtension);
        public List<string> CacheRefs
        {
            get
            {
                // Null comes back when caching is not File or when TypeName is anything other than
                // sig2Dt or sig2Dts.
                if (SignalsConfig.Instance.CacheType == CacheType.File)
                {
                    switch (_signal.TypeName)
                    {
                        case SignalType.sig2Dt:
                            // Throws InvalidCastException if a sig2Dt-tagged signal holds an
                            // element type other than Generic2DImage.
                            var sig2D = (Sig2Dt<Generic2DImage>)(object)_signal;
                            return new List<string>()
                            {
                                sig2D.Value.CacheName
                            };
                        case SignalType.sig2Dts:
                            // One name per timed entry, in list order; duplicates are kept.
                            return ((Sig2Dts<Generic2DImage>)(object)_signal).Value.Select(x => x.Value.CacheName).ToList();
                    }
                }
                return null;
            }
        }
    }
}
