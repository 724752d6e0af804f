namespace Nexus.Core.Signals
{
    /// <summary>
    /// Pixel type codes a plug-in may store in Generic2DImage.DataType for images it writes itself
    /// (the Python script results); the numbers follow the DigitalMicrograph codes (6 = 8-bit,
    /// 10 = 16-bit unsigned gray).
    /// </summary>
    public enum SupportedDataType : byte
    {
        BYTE = 6,
        UINT16 = 10
    }
}
