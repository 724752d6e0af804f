/*
 * Declares a string round-trip contract for the extra data an image may carry, plus a numbered set
 * of pixel type codes.
 */
using System.Net.Http.Headers;

namespace Nexus.Core.Signals
{
    public interface IExtendedData
    {
        string Serialize();
        /// <summary>
        /// Returns an instance instead of filling this one, so callers must use the returned
        /// object.
        /// </summary>
        IExtendedData DeSerialize(string json);
    }

    /// <summary>
    /// The tens digit groups the depth and the units digit is the channel count, with 0 meaning
    /// bare depth, e.g. CV_16UC3 = 23.
    /// </summary>
    public enum ImageDataType : uint
    {
        CV_8U = 0,
        CV_8UC1 = 1,
        CV_8UC2 = 2,
        CV_8UC3 = 3,
        CV_8UC4 = 4,
        CV_8S = 10,
        CV_8SC1 = 11,
        CV_8SC2 = 12,
        CV_8SC3 = 13,
        CV_16U = 20,
        CV_16UC1 = 21,
        CV_16UC2 = 22,
        CV_16UC3 = 23,
        CV_16S = 30,
        CV_16SC1 = 31,
        CV_16SC2 = 32,
        CV_16SC3 = 33,
        CV_32S = 40,
        CV_32SC1 = 41,
        CV_32SC2 = 42,
        CV_32SC3 = 43,
        CV_32F = 50,
        CV_32FC1 = 51,
        CV_32FC2 = 52,
        CV_32FC3 = 53,
        CV_64F = 60,
        CV_64FC1 = 61,
        CV_64FC2 = 62,
        CV_64FC3 = 63
    }
}
