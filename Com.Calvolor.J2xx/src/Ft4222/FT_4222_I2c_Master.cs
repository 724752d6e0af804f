/*
 * Wraps a Java I2C master class as a C# peer with eight int-returning calls: init, reset, status,
 * maximum transfer size, read and write, plus Ex forms of read and write that take an extra int
 * flag. A call made from C# builds a new Java array for each array argument, invokes the Java
 * method by name and JNI signature through the shared _members table, then copies the array
 * contents back and frees the local references. When Java invokes one of these methods on the
 * peer, the delegate from the matching Get...Handler routes it to an n_ method. That method
 * converts the handles to managed arrays, runs the virtual method and copies the arrays back to
 * Java. Arrays therefore act as output slots in both directions, for example buffer and
 * sizeTransferred.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx.Ft4222 {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/ft4222/FT_4222_I2c_Master", DoNotGenerateAcw=true)]
	public class FT_4222_I2c_Master : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Interfaces.II2cMaster {
		/// <summary>
		/// Cached delegates, one per Java method. Each is filled on the first call of its handler
		/// and reused afterwards.
		/// </summary>
		static Delegate? cb_getMaxTransferSize_arrayI;
		static Delegate? cb_getStatus_IarrayB;
		static Delegate? cb_init_I;
		static Delegate? cb_read_IarrayBIarrayI;
		static Delegate? cb_readEx_IIarrayBIarrayI;
		static Delegate? cb_reset;
		static Delegate? cb_write_IarrayBIarrayI;
		static Delegate? cb_writeEx_IIarrayBIarrayI;

		/// <summary>
		/// Returns the raw JNI handle of the Java class, read from _members.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			// Gives the runtime the same peer table used by every method lookup in this class.
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Both threshold members come from _members: this one returns the Java class handle,
			// and ThresholdType returns the managed type this binding was registered with.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java object; transfer decides whether the wrapper owns the handle or
		/// only borrows it.
		/// </summary>
		protected FT_4222_I2c_Master (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

#pragma warning disable 0169
		/// <summary>
		/// This method is named as the connector in the Register attribute of GetMaxTransferSize.
		/// Renaming it breaks the route from a Java call to n_GetMaxTransferSize_arrayI.
		/// </summary>
		static Delegate GetGetMaxTransferSize_arrayIHandler ()
		{
			if (cb_getMaxTransferSize_arrayI == null)
				cb_getMaxTransferSize_arrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetMaxTransferSize_arrayI);
			return cb_getMaxTransferSize_arrayI;
		}

		/// <summary>
		/// Handles a getMaxTransferSize call arriving from Java. It borrows the handles, copies the
		/// Java int array into a managed one and lets the virtual method fill it. It then copies
		/// the array back so the Java caller sees the value.
		/// </summary>
		static int n_GetMaxTransferSize_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_pMaxSize)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int[]? pMaxSize = (int[]?) JNIEnv.GetArray (native_pMaxSize, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.GetMaxTransferSize (pMaxSize);
			if (pMaxSize != null)
				JNIEnv.CopyArray (pMaxSize, native_pMaxSize);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='getMaxTransferSize' and count(parameter)=1 and parameter[1][@type='int[]']]"
		[Register ("getMaxTransferSize", "([I)I", "GetGetMaxTransferSize_arrayIHandler")]
		public unsafe virtual int GetMaxTransferSize (int[]? pMaxSize)
		{
			// pMaxSize goes to Java as a new array; any size Java writes there is copied into
			// pMaxSize in the finally block.
			IntPtr native_pMaxSize = JNIEnv.NewArray (pMaxSize);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_pMaxSize);
				// "([I)I" decodes as one int array in and an int returned, which matches the
				// single argument slot.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getMaxTransferSize.([I)I", this, __args);
				return __rm;
			} finally {
				// The copy-back happens before the local reference is deleted, and it also runs
				// when the Java call throws.
				if (pMaxSize != null) {
					JNIEnv.CopyArray (native_pMaxSize, pMaxSize);
					JNIEnv.DeleteLocalRef (native_pMaxSize);
				}
				global::System.GC.KeepAlive (pMaxSize);
			}
		}

#pragma warning disable 0169
		static Delegate GetGetStatus_IarrayBHandler ()
		{
			if (cb_getStatus_IarrayB == null)
				cb_getStatus_IarrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_I) n_GetStatus_IarrayB);
			return cb_getStatus_IarrayB;
		}

		/// <summary>
		/// deviceAddress passes through unchanged; only controllerStatus needs conversion on the
		/// way in and a copy back to Java afterwards.
		/// </summary>
		static int n_GetStatus_IarrayB (IntPtr jnienv, IntPtr native__this, int deviceAddress, IntPtr native_controllerStatus)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Byte[]? controllerStatus = (global::System.Byte[]?) JNIEnv.GetArray (native_controllerStatus, JniHandleOwnership.DoNotTransfer, typeof (global::System.Byte));
			int __ret = __this.GetStatus (deviceAddress, controllerStatus);
			if (controllerStatus != null)
				JNIEnv.CopyArray (controllerStatus, native_controllerStatus);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='getStatus' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='byte[]']]"
		[Register ("getStatus", "(I[B)I", "GetGetStatus_IarrayBHandler")]
		public unsafe virtual int GetStatus (int deviceAddress, byte[]? controllerStatus)
		{
			// controllerStatus is sent as a new Java array, so the status bytes Java writes reach
			// the caller only through the copy in the finally block.
			IntPtr native_controllerStatus = JNIEnv.NewArray (controllerStatus);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (deviceAddress);
				__args [1] = new JniArgumentValue (native_controllerStatus);
				// "(I[B)I" decodes as an int address followed by a byte array, returning int; the
				// two slots above follow that order.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getStatus.(I[B)I", this, __args);
				return __rm;
			} finally {
				if (controllerStatus != null) {
					JNIEnv.CopyArray (native_controllerStatus, controllerStatus);
					JNIEnv.DeleteLocalRef (native_controllerStatus);
				}
				global::System.GC.KeepAlive (controllerStatus);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This is the connector named by Init's Register attribute. It takes only a value
		/// argument, so its n_ method needs no array handling.
		/// </summary>
		static Delegate GetInit_IHandler ()
		{
			if (cb_init_I == null)
				cb_init_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_I) n_Init_I);
			return cb_init_I;
		}

		static int n_Init_I (IntPtr jnienv, IntPtr native__this, int kbps)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// kbps is passed straight through, and with no arrays there is nothing to copy back.
			int __ret = __this.Init (kbps);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='init' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("init", "(I)I", "GetInit_IHandler")]
		public unsafe virtual int Init (int kbps)
		{
			// With no arrays there are no local references to free, so no try/finally is needed.
			JniArgumentValue* __args = stackalloc JniArgumentValue [1];
			__args [0] = new JniArgumentValue (kbps);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("init.(I)I", this, __args);
			return __rm;
		}

#pragma warning disable 0169
		static Delegate GetRead_IarrayBIarrayIHandler ()
		{
			if (cb_read_IarrayBIarrayI == null)
				cb_read_IarrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPILIL_I) n_Read_IarrayBIarrayI);
			return cb_read_IarrayBIarrayI;
		}

		/// <summary>
		/// Converts two arrays and copies both back after the managed Read returns, so an override
		/// can hand both the bytes and the count back to the Java caller.
		/// </summary>
		static int n_Read_IarrayBIarrayI (IntPtr jnienv, IntPtr native__this, int deviceAddress, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Byte[]? buffer = (global::System.Byte[]?) JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (global::System.Byte));
			// Each array is converted on its own, so a null buffer does not prevent
			// sizeTransferred from being marshalled.
			int[]? sizeTransferred = (int[]?) JNIEnv.GetArray (native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Read (deviceAddress, buffer, sizeToTransfer, sizeTransferred);
			if (buffer != null)
				JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray (sizeTransferred, native_sizeTransferred);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='read' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='byte[]'] and parameter[3][@type='int'] and parameter[4][@type='int[]']]"
		[Register ("read", "(I[BI[I)I", "GetRead_IarrayBIarrayIHandler")]
		public unsafe virtual int Read (int deviceAddress, byte[]? buffer, int sizeToTransfer, int[]? sizeTransferred)
		{
			// Both Java arrays are created before the try. The finally block then treats each one
			// separately, copying back and deleting only the ones whose managed array is non-null.
			IntPtr native_buffer = JNIEnv.NewArray (buffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray (sizeTransferred);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (deviceAddress);
				__args [1] = new JniArgumentValue (native_buffer);
				__args [2] = new JniArgumentValue (sizeToTransfer);
				__args [3] = new JniArgumentValue (native_sizeTransferred);
				// Worked decode: "(I[BI[I)I" is int deviceAddress, byte[] buffer, int
				// sizeToTransfer and int[] sizeTransferred, returning int. This matches slots 0 to
				// 3 in that order.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("read.(I[BI[I)I", this, __args);
				return __rm;
			} finally {
				if (buffer != null) {
					JNIEnv.CopyArray (native_buffer, buffer);
					JNIEnv.DeleteLocalRef (native_buffer);
				}
				if (sizeTransferred != null) {
					JNIEnv.CopyArray (native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef (native_sizeTransferred);
				}
				// Keeps both managed arrays reachable until the call and both copy-backs have
				// finished.
				global::System.GC.KeepAlive (buffer);
				global::System.GC.KeepAlive (sizeTransferred);
			}
		}

#pragma warning disable 0169
		static Delegate GetReadEx_IIarrayBIarrayIHandler ()
		{
			if (cb_readEx_IIarrayBIarrayI == null)
				cb_readEx_IIarrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIILIL_I) n_ReadEx_IIarrayBIarrayI);
			return cb_readEx_IIarrayBIarrayI;
		}

		/// <summary>
		/// Follows the same steps as n_Read_IarrayBIarrayI, with an extra int flag passed through
		/// unchanged.
		/// </summary>
		static int n_ReadEx_IIarrayBIarrayI (IntPtr jnienv, IntPtr native__this, int deviceAddress, int flag, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Byte[]? buffer = (global::System.Byte[]?) JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (global::System.Byte));
			int[]? sizeTransferred = (int[]?) JNIEnv.GetArray (native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.ReadEx (deviceAddress, flag, buffer, sizeToTransfer, sizeTransferred);
			if (buffer != null)
				JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray (sizeTransferred, native_sizeTransferred);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='readEx' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='byte[]'] and parameter[4][@type='int'] and parameter[5][@type='int[]']]"
		[Register ("readEx", "(II[BI[I)I", "GetReadEx_IIarrayBIarrayIHandler")]
		public unsafe virtual int ReadEx (int deviceAddress, int flag, byte[]? buffer, int sizeToTransfer, int[]? sizeTransferred)
		{
			IntPtr native_buffer = JNIEnv.NewArray (buffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray (sizeTransferred);
			try {
				// There are five slots, and the flag sits in slot 1 between the address and the
				// buffer, as in "(II[BI[I)I". Swapping slots would hand Java an int where it
				// expects an array.
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (deviceAddress);
				__args [1] = new JniArgumentValue (flag);
				__args [2] = new JniArgumentValue (native_buffer);
				__args [3] = new JniArgumentValue (sizeToTransfer);
				__args [4] = new JniArgumentValue (native_sizeTransferred);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("readEx.(II[BI[I)I", this, __args);
				return __rm;
			} finally {
				if (buffer != null) {
					JNIEnv.CopyArray (native_buffer, buffer);
					JNIEnv.DeleteLocalRef (native_buffer);
				}
				if (sizeTransferred != null) {
					JNIEnv.CopyArray (native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef (native_sizeTransferred);
				}
				// Keeps both managed arrays reachable until the copy-back is done.
				global::System.GC.KeepAlive (buffer);
				global::System.GC.KeepAlive (sizeTransferred);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This is the connector for Reset. reset takes no arguments, so only the instance handle
		/// has to be resolved.
		/// </summary>
		static Delegate GetResetHandler ()
		{
			if (cb_reset == null)
				cb_reset = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Reset);
			return cb_reset;
		}

		static int n_Reset (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// There are no parameters to convert and no arrays to copy back; the managed result is
			// returned directly.
			int __ret = __this.Reset ();
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='reset' and count(parameter)=0]"
		[Register ("reset", "()I", "GetResetHandler")]
		public unsafe virtual int Reset ()
		{
			const string __id = "reset.()I";
			// null stands for an empty argument block because "()I" declares no parameters.
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			return __rm;
		}

#pragma warning disable 0169
		static Delegate GetWrite_IarrayBIarrayIHandler ()
		{
			if (cb_write_IarrayBIarrayI == null)
				cb_write_IarrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPILIL_I) n_Write_IarrayBIarrayI);
			return cb_write_IarrayBIarrayI;
		}

		/// <summary>
		/// Mirrors the read path: buffer is copied back as well, so any change the managed Write
		/// makes to the data reaches the Java caller.
		/// </summary>
		static int n_Write_IarrayBIarrayI (IntPtr jnienv, IntPtr native__this, int deviceAddress, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Byte[]? buffer = (global::System.Byte[]?) JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (global::System.Byte));
			int[]? sizeTransferred = (int[]?) JNIEnv.GetArray (native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Write (deviceAddress, buffer, sizeToTransfer, sizeTransferred);
			if (buffer != null)
				JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray (sizeTransferred, native_sizeTransferred);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='write' and count(parameter)=4 and parameter[1][@type='int'] and parameter[2][@type='byte[]'] and parameter[3][@type='int'] and parameter[4][@type='int[]']]"
		[Register ("write", "(I[BI[I)I", "GetWrite_IarrayBIarrayIHandler")]
		public unsafe virtual int Write (int deviceAddress, byte[]? buffer, int sizeToTransfer, int[]? sizeTransferred)
		{
			// Even for a write, buffer and sizeTransferred are copied back from Java after the
			// call, so the caller's buffer reflects anything the Java side changed in it.
			IntPtr native_buffer = JNIEnv.NewArray (buffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray (sizeTransferred);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [4];
				__args [0] = new JniArgumentValue (deviceAddress);
				__args [1] = new JniArgumentValue (native_buffer);
				__args [2] = new JniArgumentValue (sizeToTransfer);
				__args [3] = new JniArgumentValue (native_sizeTransferred);
				// "(I[BI[I)I" has the same shape as read, so the slot order above matches Read
				// exactly.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("write.(I[BI[I)I", this, __args);
				return __rm;
			} finally {
				if (buffer != null) {
					JNIEnv.CopyArray (native_buffer, buffer);
					JNIEnv.DeleteLocalRef (native_buffer);
				}
				if (sizeTransferred != null) {
					JNIEnv.CopyArray (native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef (native_sizeTransferred);
				}
				global::System.GC.KeepAlive (buffer);
				global::System.GC.KeepAlive (sizeTransferred);
			}
		}

#pragma warning disable 0169
		/// <summary>
		/// This is the connector for WriteEx; its name must match the third argument of WriteEx's
		/// Register attribute.
		/// </summary>
		static Delegate GetWriteEx_IIarrayBIarrayIHandler ()
		{
			if (cb_writeEx_IIarrayBIarrayI == null)
				cb_writeEx_IIarrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIILIL_I) n_WriteEx_IIarrayBIarrayI);
			return cb_writeEx_IIarrayBIarrayI;
		}

		static int n_WriteEx_IIarrayBIarrayI (IntPtr jnienv, IntPtr native__this, int deviceAddress, int flag, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_I2c_Master> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Byte[]? buffer = (global::System.Byte[]?) JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (global::System.Byte));
			int[]? sizeTransferred = (int[]?) JNIEnv.GetArray (native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof (int));
			// The flag is passed through unchanged, and both arrays are copied back to Java after
			// the managed call.
			int __ret = __this.WriteEx (deviceAddress, flag, buffer, sizeToTransfer, sizeTransferred);
			if (buffer != null)
				JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeTransferred != null)
				JNIEnv.CopyArray (sizeTransferred, native_sizeTransferred);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_I2c_Master']/method[@name='writeEx' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='byte[]'] and parameter[4][@type='int'] and parameter[5][@type='int[]']]"
		[Register ("writeEx", "(II[BI[I)I", "GetWriteEx_IIarrayBIarrayIHandler")]
		public unsafe virtual int WriteEx (int deviceAddress, int flag, byte[]? buffer, int sizeToTransfer, int[]? sizeTransferred)
		{
			IntPtr native_buffer = JNIEnv.NewArray (buffer);
			IntPtr native_sizeTransferred = JNIEnv.NewArray (sizeTransferred);
			try {
				// The slots follow "(II[BI[I)I": address, flag, buffer handle, size, then the
				// sizeTransferred handle.
				JniArgumentValue* __args = stackalloc JniArgumentValue [5];
				__args [0] = new JniArgumentValue (deviceAddress);
				__args [1] = new JniArgumentValue (flag);
				__args [2] = new JniArgumentValue (native_buffer);
				__args [3] = new JniArgumentValue (sizeToTransfer);
				__args [4] = new JniArgumentValue (native_sizeTransferred);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("writeEx.(II[BI[I)I", this, __args);
				return __rm;
			} finally {
				if (buffer != null) {
					JNIEnv.CopyArray (native_buffer, buffer);
					JNIEnv.DeleteLocalRef (native_buffer);
				}
				// sizeTransferred is copied back and released independently of buffer, so either
				// one may be null.
				if (sizeTransferred != null) {
					JNIEnv.CopyArray (native_sizeTransferred, sizeTransferred);
					JNIEnv.DeleteLocalRef (native_sizeTransferred);
				}
				global::System.GC.KeepAlive (buffer);
				global::System.GC.KeepAlive (sizeTransferred);
			}
		}
		/// <summary>
		/// Binds this type to its Java class path. Every id string above, the class handle and the
		/// threshold members are resolved through this table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/ft4222/FT_4222_I2c_Master", typeof (FT_4222_I2c_Master));
	}
}
