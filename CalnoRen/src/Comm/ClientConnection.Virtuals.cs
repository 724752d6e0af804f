/*
 * Gives every connection a default for each operation that only some instrument families offer, so
 * callers can reach them through the base type. Every member here except SetMode and GetMode
 * throws NotSupportedException with a message naming the member. SetMode and GetMode instead go
 * through SetActiveMode and GetActiveMode on this connection. None of the Task-returning members
 * is marked async, so their exception is raised at the call itself rather than stored in a faulted
 * task.
 */
using System;
using CalnoRen.Data;
using System.Collections.Generic;
using System.Threading.Tasks;
using CalnoRen.Devices;

namespace CalnoRen.Comm
{
    /// <summary>
    /// Operations only some instrument families offer (files on the device, EEPROM, licence,
    /// register access ...). The family connections override them; on any other connection they
    /// are not supported.
    /// </summary>
    public partial class ClientConnection
    {
        /// <summary>
        /// The serial type taken here is DeviceSerialV2, while the connection's own field holds a
        /// DeviceSerial.
        /// </summary>
        public virtual void SetSerial(DeviceSerialV2 serial) => throw new NotSupportedException("SetSerial is not supported by this instrument.");
        /// <summary>
        /// This throws during the call, before any Task exists. A caller that only checks the
        /// returned task, for example with ContinueWith, never sees the error; the exception
        /// surfaces at the call line instead.
        /// </summary>
        public virtual Task SetSerialAsync(DeviceSerialV2 serial) => throw new NotSupportedException("SetSerialAsync is not supported by this instrument.");
        public virtual string GetSupportedCommands() => throw new NotSupportedException("GetSupportedCommands is not supported by this instrument.");
        public virtual Task<string> GetSupportedCommandsAsync() => throw new NotSupportedException("GetSupportedCommandsAsync is not supported by this instrument.");
        public virtual byte[] GetLicenseHWID() => throw new NotSupportedException("GetLicenseHWID is not supported by this instrument.");
        public virtual Task<byte[]> GetLicenseHWIDAsync() => throw new NotSupportedException("GetLicenseHWIDAsync is not supported by this instrument.");
        /// <summary>
        /// The address is a byte, so only 0 to 255 can be passed, and each value written is 16 bits
        /// wide.
        /// </summary>
        public virtual void WriteEeprom(byte address, ushort value) => throw new NotSupportedException("WriteEeprom is not supported by this instrument.");
        public virtual Task WriteEepromAsync(byte address, ushort value) => throw new NotSupportedException("WriteEepromAsync is not supported by this instrument.");
        /// <summary>
        /// The value written here is 32 bits wide, against the 16-bit ushort of WriteEeprom; the
        /// address range is the same byte range.
        /// </summary>
        public virtual void WriteEepromUint32(byte addr, uint val) => throw new NotSupportedException("WriteEepromUint32 is not supported by this instrument.");
        public virtual ushort ReadEeprom(byte address) => throw new NotSupportedException("ReadEeprom is not supported by this instrument.");
        public virtual Task<ushort> ReadEepromAsync(byte address) => throw new NotSupportedException("ReadEepromAsync is not supported by this instrument.");
        public virtual uint ReadEepromUint32(byte address) => throw new NotSupportedException("ReadEepromUint32 is not supported by this instrument.");
        public virtual Task<uint> ReadEepromUint32Async(byte address) => throw new NotSupportedException("ReadEepromUint32Async is not supported by this instrument.");
        public virtual void ReloadData() => throw new NotSupportedException("ReloadData is not supported by this instrument.");
        public virtual Task ReloadDataAsync() => throw new NotSupportedException("ReloadDataAsync is not supported by this instrument.");
        public virtual ulong GetLicence() => throw new NotSupportedException("GetLicence is not supported by this instrument.");
        public virtual Task<ulong> GetLicenceAsync() => throw new NotSupportedException("GetLicenceAsync is not supported by this instrument.");
        /// <summary>
        /// Protected, so only this class and derived connections can call it. Base-class code that
        /// calls it succeeds only on a connection that overrides it.
        /// </summary>
        protected virtual Task<bool> TestCommandAsync() => throw new NotSupportedException("TestCommandAsync is not supported by this instrument.");
        protected virtual Task<int[]> ReadMemoryAsync() => throw new NotSupportedException("ReadMemoryAsync is not supported by this instrument.");
        protected virtual Task SetupMeasureAsync() => throw new NotSupportedException("SetupMeasureAsync is not supported by this instrument.");
        /// <summary>
        /// Internal, so only code in the same assembly can call it; the result is an int.
        /// </summary>
        internal virtual int TestMethodScript(string name) => throw new NotSupportedException("TestMethodScript is not supported by this instrument.");
        public virtual Task SetModeAsync(uint value) => throw new NotSupportedException("SetModeAsync is not supported by this instrument.");
        /// <summary>
        /// On a base connection the sync GetMode returns the kept mode while this async form
        /// throws, so the sync and async members of a pair need not behave alike.
        /// </summary>
        public virtual Task<uint> GetModeAsync() => throw new NotSupportedException("GetModeAsync is not supported by this instrument.");
        public virtual Task SetSineFreqAsync(float p) => throw new NotSupportedException("SetSineFreqAsync is not supported by this instrument.");
        public virtual Task SetMDACAsync(float fac) => throw new NotSupportedException("SetMDACAsync is not supported by this instrument.");
        public virtual void SetDataRateSpeed(ulong decValue) => throw new NotSupportedException("SetDataRateSpeed is not supported by this instrument.");
        public virtual Task SetDataRateSpeedAsync(ulong decValue) => throw new NotSupportedException("SetDataRateSpeedAsync is not supported by this instrument.");
        public virtual uint GetDeviceFree() => throw new NotSupportedException("GetDeviceFree is not supported by this instrument.");
        public virtual Task<uint> GetDeviceFreeAsync() => throw new NotSupportedException("GetDeviceFreeAsync is not supported by this instrument.");
        public virtual uint GetDeviceSize() => throw new NotSupportedException("GetDeviceSize is not supported by this instrument.");
        public virtual Task<uint> GetDeviceSizeAsync() => throw new NotSupportedException("GetDeviceSizeAsync is not supported by this instrument.");
        public virtual void ClearDeviceFiles() => throw new NotSupportedException("ClearDeviceFiles is not supported by this instrument.");
        public virtual Task ClearDeviceFilesAsync() => throw new NotSupportedException("ClearDeviceFilesAsync is not supported by this instrument.");
        public virtual List<DeviceFile> GetDeviceFiles(string dir) => throw new NotSupportedException("GetDeviceFiles is not supported by this instrument.");
        public virtual Task<List<DeviceFile>> GetDeviceFilesAsync(string dir) => throw new NotSupportedException("GetDeviceFilesAsync is not supported by this instrument.");
        public virtual DeviceFile GetDeviceFile(string filePath) => throw new NotSupportedException("GetDeviceFile is not supported by this instrument.");
        public virtual Task<DeviceFile> GetDeviceFileAsync(string filePath) => throw new NotSupportedException("GetDeviceFileAsync is not supported by this instrument.");
        public virtual void DeleteDeviceFile(string filePath) => throw new NotSupportedException("DeleteDeviceFile is not supported by this instrument.");
        public virtual Task DeleteDeviceFileAsync(string filePath) => throw new NotSupportedException("DeleteDeviceFileAsync is not supported by this instrument.");
        /// <summary>
        /// The buffer parameter is optional and defaults to null; this default throws whatever is
        /// passed.
        /// </summary>
        internal virtual Task<bool> ProcessReceivedPackageMSAsync(Buffer buffer = null) => throw new NotSupportedException("ProcessReceivedPackageMSAsync is not supported by this instrument.");
        /// <summary>
        /// The in modifier passes the string by read-only reference, so an override can read the
        /// argument but cannot reassign it.
        /// </summary>
        protected virtual Method GetMethodFromStorage(in string fileContentsMethod) => throw new NotSupportedException("GetMethodFromStorage is not supported by this instrument.");
        /// <summary>
        /// An override may replace the caller's fileContents through ref and must assign version
        /// before returning normally. This default throws, so it never assigns version, which C#
        /// allows because a throw ends the method.
        /// </summary>
        protected virtual OfflineBuffer CreateBufferFromFileContents(Method method, ref string fileContents, out float version) => throw new NotSupportedException("CreateBufferFromFileContents is not supported by this instrument.");
        protected virtual Measurement GetMeasurementFromStorage(Method method, OfflineBuffer buffer, DateTime timeStamp) => throw new NotSupportedException("GetMeasurementFromStorage is not supported by this instrument.");
        /// <summary>
        /// Default argument values are taken from the type the call is made through. A call through
        /// a ClientConnection reference uses 5000 even if an override declares another default.
        /// </summary>
        public virtual void FormatDeviceFS(uint timeout_ms = 5000) => throw new NotSupportedException("FormatDeviceFS is not supported by this instrument.");
        /// <summary>
        /// The delimiter flag defaults to true, and the same call-site rule for default values
        /// applies as for FormatDeviceFS.
        /// </summary>
        public virtual void WriteDeviceFile(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true) => throw new NotSupportedException("WriteDeviceFile is not supported by this instrument.");
        public virtual Task FormatDeviceFSAsync(uint timeout_ms = 5000) => throw new NotSupportedException("FormatDeviceFSAsync is not supported by this instrument.");
        /// <summary>
        /// The year is a ushort and the other parts are bytes; this default checks no ranges before
        /// throwing.
        /// </summary>
        public virtual void SetDateTime(ushort year, byte month, byte day, byte hour, byte min, byte sec) => throw new NotSupportedException("SetDateTime is not supported by this instrument.");
        public virtual Task SetDateTimeAsync(ushort year, byte month, byte day, byte hour, byte min, byte sec) => throw new NotSupportedException("SetDateTimeAsync is not supported by this instrument.");
        public virtual Task WriteDeviceFileAsync(string path, string file, bool appendInternalStorageMeasurementMethodDelimiter = true) => throw new NotSupportedException("WriteDeviceFileAsync is not supported by this instrument.");
        public virtual Measurement LoadDeviceFile(DeviceFile file) => throw new NotSupportedException("LoadDeviceFile is not supported by this instrument.");
        protected virtual ValueTuple<string, string> SplitDeviceFileContents(DeviceFile file) => throw new NotSupportedException("SplitDeviceFileContents is not supported by this instrument.");
        /// <summary>
        /// The uint is cast to EnumMode without checking that it names a defined member, so any
        /// value converts. SetMode(GetMode()) sets the mode that is already active.
        /// </summary>
        public virtual void SetMode(uint value) => SetActiveMode((EnumMode)value);
        // The mode the connection keeps; connections that read it from the device override this.
        public virtual uint GetMode() => (uint)GetActiveMode();
        public virtual void SetSineFreq(float freq) => throw new NotSupportedException("SetSineFreq is not supported by this instrument.");
        public virtual void SetMDAC(float fac) => throw new NotSupportedException("SetMDAC is not supported by this instrument.");
        public virtual void SetReadInterval(uint timeMS) => throw new NotSupportedException("SetReadInterval is not supported by this instrument.");
        public virtual Task SetReadIntervalAsync(uint timeMS) => throw new NotSupportedException("SetReadIntervalAsync is not supported by this instrument.");
        public virtual uint GetHWRevision() => throw new NotSupportedException("GetHWRevision is not supported by this instrument.");
        public virtual Task<uint> GetHWRevisionAsync() => throw new NotSupportedException("GetHWRevisionAsync is not supported by this instrument.");
        public virtual string GetSupportedTechniques() => throw new NotSupportedException("GetSupportedTechniques is not supported by this instrument.");
        /// <summary>
        /// GetSupportedTechniquesASync awaits this only when the connection is a
        /// ClientConnectionPS4, and parses the returned text with ParseTechniqueCodes before
        /// caching it. Other connections take the remote-command path there, so they do not reach
        /// this default from that method.
        /// </summary>
        public virtual Task<string> GetSupportedTechniquesAsync() => throw new NotSupportedException("GetSupportedTechniquesAsync is not supported by this instrument.");
        /// <summary>
        /// The result is an int, and the correction data is passed as a single string.
        /// </summary>
        internal virtual int SendCorrectionData(string correctionData) => throw new NotSupportedException("SendCorrectionData is not supported by this instrument.");
    }
}
