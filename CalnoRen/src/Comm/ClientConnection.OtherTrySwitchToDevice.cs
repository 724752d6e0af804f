using Newtonsoft.Json;
using CalnoRen.Devices;
using System;
using System.ComponentModel;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace CalnoRen.Comm
{
	/// <summary>
	/// Handles the communication between computer and Emstat device using the provided <see cref="DeviceConnection"/>. 
	/// The communication class handles all communication protocol bytes and provides a functional interface to the physical Emstat device.
	/// </summary>
	public partial class ClientConnection : INotifyPropertyChanged
	{
		

		#region DEVICE IDENTITY SWITCHING

		/// <summary>
		/// Tries to read the serial from the device once and keeps it.
		/// </summary>
		/// <returns>The device serial, or null when the device could not provide it.</returns>
		public async Task<DeviceSerial> TrySwitchToDeviceIfSerialAndFW()
		{
			// A null after a failed read makes the next call try again.
			if (_deviceSerial == null)
			{
				// The placeholder is set before the await, so a call made while the read is
				// pending returns the empty object instead of starting a second read.
				_deviceSerial = new DeviceSerial();
				try
				{
					// Any exception other than the two caught below leaves the placeholder stored,
					// and later calls will not retry.
					_deviceSerial = await DeviceSerialHelperClass.ReadSerialAsync(this);
				}
				catch (NotSupportedException) { _deviceSerial = null; }
				catch (System.TimeoutException) { _deviceSerial = null; }
			}
			return _deviceSerial;
		}

		#endregion

	}
}
