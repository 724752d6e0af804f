/*
 * Finds Bluetooth devices and connects to them over a socket. DiscoverDevices wraps each matching
 * entry from OptionsFactory.Message() in a BluetoothDevice that keeps its ConnectionConfig;
 * OpenSocket later selects that device for the serial-port service, waits 1.1 s and opens the
 * socket through a new factory. Open and OpenAsync ignore any requested baud rate, set the
 * CalnoRen protocol and start a 2.5 s timer that calls config.LoadPaired until Close stops it.
 * Reads throw unless config.HasMessages() is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Timers;
using CalnoRen.Comm;
using CalnoRen.Devices;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Devices
{
	/// <summary>
	/// Device that communicates with CalnoRen devices via bluetooth
	/// </summary>
	public class BluetoothDevice : SocketDevice
	{
		private ConnectionConfig config;
		private OptionsFactory factory;
		private NetworkStream stream;
		private Timer keepAliveTimer;

		internal BluetoothDevice(ConnectionConfig device)
			=> config = device;

		public override string ToString()
			=> config.GetDeviceName() + " - Bluetooth Device";

		public override Socket OpenSocket()
		{
			config.LoadPaired();
			factory = new OptionsFactory();
			factory.SelectDevice(config.Message(), BluetoothService.SerialPort);
			// Blocks the calling thread for 1100 ms between selecting the device and opening the
			// socket; OpenSocketAsync moves the whole call onto the thread pool so async callers
			// are not held.
			Task.Delay(1100).Wait();
			config.LoadPaired();
			return factory.OpenSocket();
		}

		public override async Task<Socket> OpenSocketAsync() => await Task.Run(() => OpenSocket());

		public static List<Device> DiscoverDevices(ref string errors)
		{
			var k = new List<Device>();
			try
			{
				OptionsFactory bluetoothClient = new OptionsFactory();
				var deviceInfo = bluetoothClient.Message();
				// Only devices whose name starts with "PS", or is exactly "PSSTAT_CALVOLOR", are
				// listed; PlatformNotSupportedException yields an empty list.
				foreach (var current in deviceInfo)
					if (current.GetDeviceName().StartsWith("PS") || current.GetDeviceName().Equals("PSSTAT_CALVOLOR"))
						k.Add(new BluetoothDevice(current));
			}
			catch (PlatformNotSupportedException) { }
			return k;
		}

		public static async Task<List<Device>> DiscoverDevicesAsync()
		{
			var errors = string.Empty;
			// Runs the blocking discovery on the thread pool.
			return await Task.Run(() => DiscoverDevices(ref errors));
		}

		/// <summary>
		/// HasMessages is checked before every read; when it is false the base read is skipped and
		/// a plain Exception is thrown.
		/// </summary>
		public override string Read() => config.HasMessages() ? base.Read() : throw new Exception("Failure reading from bluetooth device");
		public override async Task<string> ReadAsync() => config.HasMessages() ? await base.ReadAsync() : throw new Exception("Failure reading from bluetooth device");

		public override int Baudrate { get { return 230400; } }

		public override void Open(int baudrate)
		{
			Open();
		}

		public override async Task OpenAsync(int baudrate)
		{
			await OpenAsync();
		}

		public override void Open()
		{
			base.Open();

			DeviceProtocol = DeviceProtocol.CalnoRenDevice;
			keepAliveTimer = new Timer();
			// System.Timers.Timer raises Elapsed on a thread-pool thread, so LoadPaired can run
			// while a read is in progress.
			keepAliveTimer.Interval = 2500.0;
			keepAliveTimer.Elapsed += OnKeepAliveElapsed;
			keepAliveTimer.Enabled = true;
			keepAliveTimer.Start();
		}

		public override async Task OpenAsync()
		{
			await base.OpenAsync();

			DeviceProtocol = DeviceProtocol.CalnoRenDevice;
			keepAliveTimer = new Timer();
			keepAliveTimer.Interval = 2500.0;
			keepAliveTimer.Elapsed += OnKeepAliveElapsed;
			keepAliveTimer.Enabled = true;
			keepAliveTimer.Start();
		}

		private void OnKeepAliveElapsed(object sender, ElapsedEventArgs e) => config.LoadPaired();

		public override void Close()
		{
			base.Close();
			// Null when Close runs before any Open.
			if (keepAliveTimer != null)
			{
				keepAliveTimer.Stop();
				keepAliveTimer.Dispose();
			}
		}

		public override bool IsWireless { get { return true; } }
		public override bool IsProgramPortOnly { get { return false; } }
	}
}
