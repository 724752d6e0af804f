/*
 * Turns a 2D image's raw bytes into an OpenCV matrix, trims extreme values and normalizes the
 * result. The image's own Velox display range selects value-based trimming. Without that range,
 * outlier limits from the application settings are used instead.
 */
using System;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using OpenCvSharp;
using CyraVan.VeloxParser.Models;

namespace CyraVan.DigitalMicrograph;

public class VeloxSignalProcessor : ISig2DProcessor, ISignalProcessor {
    private INexusDataPlugin _plugin;

    public VeloxSignalProcessor(Serilog.ILogger log, INexusDataPlugin plugin) {
        _plugin = plugin;
    }

    public Guid PluginId() {
        return _plugin.Id();
    }

    public IExtendedData ExtendedDataActivator() {
        return new VeloxImageSettings();
    }

    /// <summary>
    /// Returns the signal unchanged; all image work happens in ImagePreprocess.
    /// </summary>
    public IGenericSignal Process(IGenericSignal rawSignal) {
        return rawSignal;
    }

    /// <summary>
    /// Maps a data-type code to a single-channel OpenCV type. Codes 1 and 3, 4 and 7, and 5 and 6
    /// share a type. Any code outside 1 to 9 throws, naming the plugin.
    /// </summary>
    public MatType InternalTypesMapping(byte dataType) {
        return dataType switch {
            1 => MatType.CV_16SC1,
            2 => MatType.CV_32FC1,
            3 => MatType.CV_16SC1,
            4 => MatType.CV_32SC1,
            5 => MatType.CV_16UC1,
            6 => MatType.CV_16UC1,
            7 => MatType.CV_32SC1,
            8 => MatType.CV_64FC1,
            9 => MatType.CV_8SC1,
            _ => throw new NotImplementedException($"[{_plugin.Name()}] Type mapping is not defined for type: [unknown] {dataType}"),
        };
    }

    public Mat ImagePreprocess(Generic2DImage image) {
        var rawMatrix = ((ISig2DProcessor)this).CreateMatFromRawData(image.ImageBytes, image.YDimension, image.XDimension, image.DataType);
        // A null ExtendedData passes this cast, but an object of another type throws
        // InvalidCastException.
        var veloxSettings = (VeloxImageSettings)image.ExtendedData;

        Mat trimmedMat;

        // Index-based trimming runs only when both ends are null or there are no settings. If just
        // one end is set, the value-based call receives null for the other.
        if (veloxSettings?.DisplayLevelsRangeBegin == null && veloxSettings?.DisplayLevelsRangeEnd == null) {
            object? low = null, high = null;
            AppSettings.Instance.ExtendedParameters.TryGetValue("Velox.DefaultOutliers.Min", out low);
            AppSettings.Instance.ExtendedParameters.TryGetValue("Velox.DefaultOutliers.Max", out high);

            trimmedMat = ((ISig2DProcessor)this).TrimOutliersIndexBased(rawMatrix,
                Convert.ToDouble(low), 
                Convert.ToDouble(high));
        }

        else {
            // got all what we need for display level builtin range filtering
            trimmedMat = ((ISig2DProcessor)this).TrimOutliersPixelsValueBased(rawMatrix, veloxSettings?.DisplayLevelsRangeBegin, veloxSettings?.DisplayLevelsRangeEnd);
        }

        return ((ISig2DProcessor)this).Normalize(trimmedMat);
    }
}
