/*
 * Converts raw two-dimensional TIA image data into a normalized OpenCV Mat and reports the plugin
 * identity and settings type for this processor. ImagePreprocess builds the Mat from the image
 * bytes and then normalizes it, trimming outliers first when two application-wide settings allow
 * it. InternalTypesMapping gives the Mat element type for each stored type code. Process returns
 * signals unchanged.
 */
using System;
using OpenCvSharp;
using Nexus.Core.Shared;
using Serilog;
using Nexus.Core.Shared.Interfaces.Plugins;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using CyraVan.DigitalMicrograph.Models;

namespace CyraVan.DigitalMicrograph;

public class TiaSignalProcessor:ISig2DProcessor, ISignalProcessor {
    private readonly INexusDataPlugin _plugin;

    public TiaSignalProcessor(ILogger log, INexusDataPlugin plugin)
    {
        _plugin = plugin;
    }
    
    public Guid PluginId()
    {
        return _plugin.Id();
    }
    
    public IExtendedData ExtendedDataActivator()
    {
        return new TiaImageSettings();
    }

    public IGenericSignal Process(IGenericSignal rawSignal)
    {
        return rawSignal;
    }

    public Mat ImagePreprocess(Generic2DImage image)
    {
        // Rows come from YDimension and columns from XDimension, so swapping these would transpose
        // non-square images.
        var src = ((ISig2DProcessor)this).CreateMatFromRawData(image.ImageBytes, image.YDimension, image.XDimension, image.DataType);

        if (AppSettings.Instance.ExtendedParameters.TryGetValue("Tia.DefaultOutliers.Min", out var TrimMin) &&
            AppSettings.Instance.ExtendedParameters.TryGetValue("Tia.DefaultOutliers.Max", out var TrimMax) &&
            TrimMin != null &&
            TrimMax != null)
        {
            return ((ISig2DProcessor)this).Normalize(((ISig2DProcessor)this).TrimOutliersIndexBased(src, Convert.ToDouble(TrimMin), Convert.ToDouble(TrimMax)));
        }
        
        return ((ISig2DProcessor)this).Normalize(src);
    }

    MatType ISig2DProcessor.InternalTypesMapping(byte dataType)
    {
        var exceptionMessage = $"[{_plugin.Name()}] Type mapping is not defined for type: ";
        // Codes 9 and 10 throw an exception. Any code outside 1–10 also throws, with "[unknown]"
        // in its message.
        return dataType switch {
            1 => MatType.CV_8UC1,
            2 => MatType.CV_16UC1,
            3 => MatType.CV_32SC1,
            4 => MatType.CV_8SC1,
            5 => MatType.CV_16SC1,
            6 => MatType.CV_32SC1,
            7 => MatType.CV_32FC1,
            8 => MatType.CV_64FC1,
            9 => throw new NotImplementedException(exceptionMessage + dataType.ToString()),
            10 => throw new NotImplementedException(exceptionMessage + dataType.ToString()),
            _ => throw new NotImplementedException(exceptionMessage + "[unknown] " + dataType.ToString())
        };
    }
}
