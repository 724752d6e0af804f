/*
 * Describes one 2D image by Id, size, pixel scale and type code, while the pixel bytes live
 * outside the object. Every get or set of ImageBytes is a separate DotNetFileDriver call keyed by
 * Id.
 */
using System;
using System.IO;
using Nexus.Core.Config;
using Nexus.Core.Signals.DataTypes.Base;
using Nexus.Core.SharedFileDriver;

namespace Nexus.Core.Signals
{
    public class Generic2DImage : Signal2DType
    {
        public Generic2DImage(Guid id)
        {
            // Id cannot change after construction because it is the key for both the stored bytes
            // and CacheName.
            Id = id;
        }

        public Guid Id { get; }
        public string Name { get; set; }
        /// <summary>
        /// Uses the same underlying type as ImageDataType, so values of that enum can be cast into
        /// it.
        /// </summary>
        public uint DataType { get; set; }
        public ulong XDimension { get; set; }
        public ulong YDimension { get; set; }

        public byte[] ImageBytes
        {
            get
            {
                return DotNetFileDriver.FileToReference(Id);
            }
            set
            {
                DotNetFileDriver.ToFile(value, Id);
            }
        }
        public double PixelSizeX { get; set; }
        public double PixelSizeY { get; set; }
        public string PixelSizeUnitX { get; set; }
        public string PixelSizeUnitY { get; set; }
        public double DurationMs { get; set; }
        public IExtendedData ExtendedData { get; set; }

        /// <summary>
        /// Same scheme as ExperimentSignal.CacheName, but with ReferenceFileExtension and this
        /// image's own Id.
        /// </summary>
        public string CacheName => SignalsConfig.Instance.CacheType != CacheType.File ? "" : Path.Combine(SignalsConfig.Instance.CachePath,  Id.ToString("N") + SignalsConfig.Instance.ReferenceFileExtension);
    }
}
