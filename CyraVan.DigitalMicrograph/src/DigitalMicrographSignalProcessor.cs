/*
 * Turns DigitalMicrograph 2D image signals into OpenCV matrices for display. Process returns
 * signals unchanged, while ImagePreprocess builds a Mat from the image's raw bytes, trims outliers
 * and normalizes the result. Trim bounds come from the settings attached to each image, or from
 * app-wide extended parameters when the image sets neither bound. The explicit
 * InternalTypesMapping implementation turns a data type byte into an OpenCV MatType and throws for
 * codes it does not map.
 */
using System;
using CyraVan.DigitalMicrograph.Models;
using Nexus.Core.Shared.Interfaces.Plugins;
using OpenCvSharp;
using Serilog;

namespace CyraVan.DigitalMicrograph
{
    public class DigitalMicrographSignalProcessor : ISig2DProcessor
    {
        private readonly INexusDataPlugin _plugin;

        public DigitalMicrographSignalProcessor(ILogger log, INexusDataPlugin plugin)
        {
            _plugin = plugin;
        }

        public Guid PluginId() => _plugin.Id();

        public Nexus.Core.Signals.IExtendedData ExtendedDataActivator()
        {
            return new DigitalMicrographImageSettings();
        }

        public Nexus.Core.Signals.Types.Base.IGenericSignal Process(Nexus.Core.Signals.Types.Base.IGenericSignal rawSignal)
        {
            return rawSignal; // No signal plotting
        }

        public Mat ImagePreprocess(Nexus.Core.Signals.Generic2DImage image)
        {
            Mat normImg;
            // The cast is needed because ISig2DProcessor's default members can only be called
            // through the interface type. Rows come from YDimension and columns from XDimension.
            var img = ((ISig2DProcessor)this).CreateMatFromRawData(image.ImageBytes,
                image.YDimension,
                image.XDimension,
                image.DataType);
            // A direct cast throws InvalidCastException if ExtendedData is some other type, while
            // a null ExtendedData stays null and is handled by the null-conditional checks below.
            var settings = (DigitalMicrographImageSettings)image.ExtendedData;
            // The app-wide fallback applies only when both bounds are missing; if just one is set,
            // the other is passed on as null.
            if (settings?.EstimatedMinTrimPercentage == null && settings?.EstimatedMaxTrimPercentage == null)
            {
                object? defaultMin = null;
                object? defaultMax = null;
                Nexus.Core.Shared.AppSettings.Instance.ExtendedParameters.TryGetValue("DigitalMicrograph.DefaultOutliers.Min", out defaultMin);
                Nexus.Core.Shared.AppSettings.Instance.ExtendedParameters.TryGetValue("DigitalMicrograph.DefaultOutliers.Max", out defaultMax);
                normImg = ((ISig2DProcessor)this).TrimOutliersIndexBased(img, Convert.ToDouble(defaultMin), Convert.ToDouble(defaultMax));
            }
            else
            {
                // Stored bounds are multiplied by 100 before trimming, so 0.02 becomes 2, while
                // the app-wide defaults are passed unscaled.
                normImg = ((ISig2DProcessor)this).TrimOutliersIndexBased(img,
                    settings?.EstimatedMinTrimPercentage == null ? null : settings?.EstimatedMinTrimPercentage * 100,
                    settings?.EstimatedMaxTrimPercentage == null ? null : settings?.EstimatedMaxTrimPercentage * 100);
            }
            return ((ISig2DProcessor)this).Normalize(normImg);
        }

        MatType ISig2DProcessor.InternalTypesMapping(byte dataType)
        {
            // Every failure message starts with the plugin name so the failing plugin can be
            // identified.
            var errorMessage = $"[{_plugin.Name()}] Type mapping is not defined for type: ";
            int retVal;
            switch (dataType)
            {
                // Several codes share a type: 6 and 14 both give CV_8U, and 7 and 11 both give
                // CV_32S.
                case 1://   INT16 = 1,
                    retVal = (int)MatType.CV_16S;
                    break;
                case 2://FLOAT = 2,
                    retVal = (int)MatType.CV_32F;  // FLOAT
                    break;
                case 3://COMPLEX = 3,  // != COMPLEX_FLOAT
                    throw new NotImplementedException(errorMessage + dataType);
                case 5:
                    throw new NotImplementedException(errorMessage + dataType);
                case 6:
                    retVal = (int)MatType.CV_8U;
                    break;
                case 9:
                    retVal = (int)MatType.CV_8S;
                    break;
                case 10:
                    retVal = (int)MatType.CV_16U;
                    break;
                case 7:
                    retVal = (int)MatType.CV_32S;
                    break;
                case 14:
                    retVal = (int)MatType.CV_8U;
                    break;
                case 11:
                    retVal = (int)MatType.CV_32S;
                    break;
                // Unsupported types in this context or not explicitly defined
                case 8:
                case 12:
                case 13:
                case 17:
                case 18:
                case 19:
                    throw new NotImplementedException(errorMessage + dataType);
                case 20:
                case 21:
                case 22:
                case 23:
                case 24:
                case 25:
                case 26:
                case 27:
                    throw new NotImplementedException(errorMessage + dataType);
                case 28:
                    throw new NotImplementedException(errorMessage + dataType);

                // Listed unsupported codes and unknown codes both throw, but only unknown codes
                // get the "[unknown]" marker.
                default:
                    throw new NotImplementedException(errorMessage + "[unknown] " + dataType);
            }

            // retVal holds the integer form of the chosen MatType, which is converted back here.
            return (MatType)retVal;
        }
    }
}
