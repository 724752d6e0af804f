/*
 * Serial device that uploads firmware through an ARM uploader on the port's stream, switches to
 * 115200 baud for download mode, and resets by pulsing DTR.
 */
using CalnoRen.Comm;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Devices
{
	public class ARMFTDIDevice : CALVOLORDevice
	{
		public ARMFTDIDevice(CALVOLORPort.CALVOLORDevice intdevice) : base(intdevice) { }

		public override FirmwareUploader GetFirmwareUploader()
		{
			return new ARMUploader(this.CALVOLORPort.BaseStream);
		}

		public override void EnterDownloadMode()
		{
			this.CALVOLORPort.SetBaudrate(115200u);
		}

		/// <summary>
		/// Holds DTR high for 100 ms, then low, and waits another 100 ms before returning.
		/// </summary>
		public void Reset()
		{
			this.CALVOLORPort.DTR = true;
			System.Threading.Thread.Sleep(100);
			this.CALVOLORPort.DTR = false;
			System.Threading.Thread.Sleep(100);
		}
	}
}
