/*
 * Firmware uploads use an ARMUploader on the port's base stream, and download mode only switches
 * the port to 115200 baud.
 */
using System.Threading;
using CalnoRen.Comm;
using CalnoRen.Windows.Comm;

namespace CalnoRen.Windows.Devices
{
	public class ARMFTDIDevice : CALVOLORDevice
	{
		public override FirmwareUploader GetFirmwareUploader()
		{
			var uploader = new ARMUploader(CALVOLORPort.BaseStream);
			return uploader;
		}

		public override void EnterDownloadMode()
		{
			CALVOLORPort.SetBaudrate(115200u);
		}

		public void Reset()
		{
			// Holds DTR high for 100 ms, then low for another 100 ms before returning.
			CALVOLORPort.DTR = true;
			Thread.Sleep(100);
			CALVOLORPort.DTR = false;
			Thread.Sleep(100);
		}
	}
}
