// Another version of ClientConnection's 24- and 8-bit limits and its supportedTechniques field.
// Left out of the build: ClientConnection.NumberAndBitHelpers.cs declares the built ones; INT24_MAX and INT8_MAX nothing uses.
using CalnoRen.AuxInput;
using CalnoRen.Calibration;
using CalnoRen.CV;
using CalnoRen.Devices;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Zip;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using static CalnoRen.Method;
using static CalnoRen.Store.DataArrayAsset;

namespace CalnoRen.Comm
{
    public partial class ClientConnection :  INotifyPropertyChanged
    {
        /// <summary>
        /// Largest unsigned 24-bit value, 2^24 - 1.
        /// </summary>
        public const int UINT24_MAX = 16777215;
        /// <summary>
        /// Signed 24-bit range, -2^23 to 2^23 - 1.
        /// </summary>
        public const int INT24_MIN = -8388608;
        public const int INT24_MAX = 8388607;
        public const int INT8_MIN = -128;
        public const int INT8_MAX = 127;
        private int[] supportedTechniques;
    }
}
