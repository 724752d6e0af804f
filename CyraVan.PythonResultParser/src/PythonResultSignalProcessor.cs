using OpenCvSharp;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types.Base;
using Serilog;
using Nexus.Core.Shared.Interfaces.Plugins;
using CyraVan.PythonResultParser.Models;

namespace CyraVan.PythonResultParser;

/// <summary>
/// This is a python result image processor - it simply preprocesses images into gray versions
/// </summary>
public class PythonResultSignalProcessor : ISig2DProcessor
{
    private INexusDataPlugin plugin;

    /// <summary>
    /// PluginId
    /// </summary>
    /// <returns></returns>
    public Guid PluginId() { return plugin.Id(); }

    public PythonResultSignalProcessor(ILogger log, INexusDataPlugin plugin)
    {
        this.plugin = plugin;
    }

    public IExtendedData ExtendedDataActivator()
    {
        return new PythonResultImageSettings();
    }

    /// <summary>
    /// Returns the signal unchanged; all image work happens in ImagePreprocess.
    /// </summary>
    public IGenericSignal Process(IGenericSignal rawSignal)
    {
        return rawSignal;
    }

    public Mat ImagePreprocess(Generic2DImage image)
    {
        /// Supplied "from raw" input image is in original polarity gray-scale

        /// Convert (construct) mat from raw input image
        Mat mat = ((ISig2DProcessor)this).CreateMatFromRawData(image.ImageBytes, image.YDimension, image.XDimension, image.DataType);
        Mat output = new Mat();
        /// min max contrast stretch done
        Cv2.Normalize(mat, output, 0, 65535, NormTypes.MinMax, (int)MatType.CV_16UC1, null);

        return output;
    }

    /// <summary>
    /// Maps the stored data type byte to the Mat type used when building the matrix from raw bytes.
    /// Any type not listed throws.
    /// </summary>
    MatType ISig2DProcessor.InternalTypesMapping(byte dataType)
    {
        switch (dataType)
        {
            case (byte)Nexus.Core.Signals.SupportedDataType.BYTE: /// 8bpp gray
                return MatType.CV_8UC1;
            case (byte)Nexus.Core.Signals.SupportedDataType.UINT16: /// 16bpp gray16
                return MatType.CV_16UC1;
            default: throw new NotImplementedException($"[{plugin.Name()}] Type mapping is not defined for type: [unknown] " + dataType.ToString());
        }
    }
}
