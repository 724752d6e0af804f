/*
 * Wraps a Java peer object so C# code can call its init, reset, mode, driving-strength,
 * quick-response, status, read and write methods, and lets Java call back into C# subclasses
 * through the same virtual methods. Each public method packs its arguments into JNI argument
 * values, copies managed arrays into new Java arrays, and invokes the Java method by name and
 * signature through the shared _members table. Afterwards it copies the arrays back so values
 * written by Java reach the caller. In the other direction, each Get...Handler builds and caches a
 * delegate over an n_ method, and the Register attribute on the matching public method names that
 * handler. The n_ method finds the managed peer, makes managed copies of any Java arrays, calls
 * the virtual method, and copies the results back into the Java arrays.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx.Ft4222 {
	[global::Android.Runtime.Register ("com/calvolor/j2xx/ft4222/FT_4222_Spi_Slave", DoNotGenerateAcw=true)]
	public class FT_4222_Spi_Slave : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Interfaces.ISpiSlave {
		/// <summary>
		/// Raw JNI class handle of the Java class, read from _members, for code that needs the
		/// class reference itself rather than an instance.
		/// </summary>
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Hands the runtime the same _members table that every method below invokes through.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Both threshold values come from _members: the Java class handle here, and below the
		/// managed type the table was built with.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Wraps an existing Java reference rather than creating a new Java object. transfer says
		/// whether this wrapper takes over the handle or leaves it with the caller. It is the only
		/// constructor and it is protected, so instances come from the runtime or from subclasses.
		/// </summary>
		protected FT_4222_Spi_Slave (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

		/// <summary>
		/// Cached delegate for the getRxStatus callback. It is null until
		/// GetGetRxStatus_arrayIHandler first runs, and later lookups reuse it.
		/// </summary>
		static Delegate? cb_getRxStatus_arrayI;
#pragma warning disable 0169
		/// <summary>
		/// Named by the Register attribute on GetRxStatus. It creates the delegate on first use,
		/// typed as _JniMarshal_PPL_I (env, this, one reference, int result), and returns the
		/// cached one afterwards.
		/// </summary>
		static Delegate GetGetRxStatus_arrayIHandler ()
		{
			if (cb_getRxStatus_arrayI == null)
				cb_getRxStatus_arrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetRxStatus_arrayI);
			return cb_getRxStatus_arrayI;
		}

		/// <summary>
		/// Runs when Java invokes getRxStatus through the registered callback. It receives the JNI
		/// environment, the Java this reference and the Java int array as raw handles.
		/// </summary>
		static int n_GetRxStatus_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_pRxSize)
		{
			// DoNotTransfer leaves the Java reference owned by the caller. The trailing ! assumes
			// a managed peer exists for that reference.
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			// GetArray makes a managed copy, so changes made by GetRxStatus stay invisible to Java
			// until they are copied back below.
			int[]? pRxSize = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_pRxSize, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.GetRxStatus (pRxSize);
			// Copy back only when Java passed an array. A null Java argument stays null and
			// nothing is written.
			if (pRxSize != null)
				global::Android.Runtime.JNIEnv.CopyArray (pRxSize, native_pRxSize);
			return __ret;
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_init;
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Same lazy pattern as the getRxStatus handler, for the parameterless init callback, which
		/// uses the (env, this) → int delegate shape.
		/// </summary>
		static Delegate GetInitHandler ()
		{
			if (cb_init == null)
				cb_init = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Init);
			return cb_init;
		}

		/// <summary>
		/// There are no arguments to convert, so the peer's Init result goes straight back to Java.
		/// </summary>
		static int n_Init (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Init ();
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_read_arrayBIarrayI;
#pragma warning restore 0169

#pragma warning disable 0169
		/// <summary>
		/// Uses _JniMarshal_PPLIL_I: buffer reference, int size, int-array reference, int result.
		/// </summary>
		static Delegate GetRead_arrayBIarrayIHandler ()
		{
			if (cb_read_arrayBIarrayI == null)
				cb_read_arrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_I) n_Read_arrayBIarrayI);
			return cb_read_arrayBIarrayI;
		}

		/// <summary>
		/// bufferSize is passed through unchanged. Both arrays are copied in, handed to Read and
		/// copied back, so whatever Read writes into either array reaches Java.
		/// </summary>
		static int n_Read_arrayBIarrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_buffer, int bufferSize, IntPtr native_sizeOfRead)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			byte[]? buffer = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (byte));
			int[]? sizeOfRead = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_sizeOfRead, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Read (buffer, bufferSize, sizeOfRead);
			// Each array is copied back on its own, so a null buffer does not prevent sizeOfRead
			// from being copied, and the reverse.
			if (buffer != null)
				global::Android.Runtime.JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeOfRead != null)
				global::Android.Runtime.JNIEnv.CopyArray (sizeOfRead, native_sizeOfRead);
			return __ret;
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_reset;
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetResetHandler ()
		{
			if (cb_reset == null)
				cb_reset = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Reset);
			return cb_reset;
		}

		/// <summary>
		/// Reset, like Init, takes only the environment and this handles.
		/// </summary>
		static int n_Reset (IntPtr jnienv, IntPtr native__this)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.Reset ();
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_setDrivingStrength_III;
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetSetDrivingStrength_IIIHandler ()
		{
			if (cb_setDrivingStrength_III == null)
				cb_setDrivingStrength_III = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIII_I) n_SetDrivingStrength_III);
			return cb_setDrivingStrength_III;
		}

		/// <summary>
		/// The three ints arrive in Java order and fit the _JniMarshal_PPIII_I shape. There are no
		/// arrays here, so nothing is copied back.
		/// </summary>
		static int n_SetDrivingStrength_III (IntPtr jnienv, IntPtr native__this, int clkStrength, int ioStrength, int ssoStregth)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.SetDrivingStrength (clkStrength, ioStrength, ssoStregth);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_setMode_II;
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetSetMode_IIHandler ()
		{
			if (cb_setMode_II == null)
				cb_setMode_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_I) n_SetMode_II);
			return cb_setMode_II;
		}

		/// <summary>
		/// Two plain ints pass straight through in the order cpol, cpha.
		/// </summary>
		static int n_SetMode_II (IntPtr jnienv, IntPtr native__this, int cpol, int cpha)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.SetMode (cpol, cpha);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_setRxQuickResponse_Z;
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetSetRxQuickResponse_ZHandler ()
		{
			if (cb_setRxQuickResponse_Z == null)
				cb_setRxQuickResponse_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_I) n_SetRxQuickResponse_Z);
			return cb_setRxQuickResponse_Z;
		}

		/// <summary>
		/// The JNI boolean arrives already converted to bool through the _JniMarshal_PPZ_I
		/// delegate.
		/// </summary>
		static int n_SetRxQuickResponse_Z (IntPtr jnienv, IntPtr native__this, bool enable)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			return __this.SetRxQuickResponse (enable);
		}
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate? cb_write_arrayBIarrayI;
#pragma warning restore 0169

#pragma warning disable 0169
		static Delegate GetWrite_arrayBIarrayIHandler ()
		{
			if (cb_write_arrayBIarrayI == null)
				cb_write_arrayBIarrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_I) n_Write_arrayBIarrayI);
			return cb_write_arrayBIarrayI;
		}

		/// <summary>
		/// Same shape and copy-back steps as the read callback, using the same _JniMarshal_PPLIL_I
		/// delegate. buffer is copied back to Java as well as sizeTransferred.
		/// </summary>
		static int n_Write_arrayBIarrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_buffer, int bufferSize, IntPtr native_sizeTransferred)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			byte[]? buffer = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_buffer, JniHandleOwnership.DoNotTransfer, typeof (byte));
			int[]? sizeTransferred = (int[]?) global::Android.Runtime.JNIEnv.GetArray (native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Write (buffer, bufferSize, sizeTransferred);
			if (buffer != null)
				global::Android.Runtime.JNIEnv.CopyArray (buffer, native_buffer);
			if (sizeTransferred != null)
				global::Android.Runtime.JNIEnv.CopyArray (sizeTransferred, native_sizeTransferred);
			return __ret;
		}
#pragma warning restore 0169

		/// <summary>
		/// Member table keyed by the Java class name and this managed type. Every Invoke call and
		/// the class_ref, threshold and JniPeerMembers properties go through it. It is static
		/// readonly, so it is built once for the type.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/ft4222/FT_4222_Spi_Slave", typeof (FT_4222_Spi_Slave));
		// signature: getRxStatus([I)I
		[global::Android.Runtime.Register ("getRxStatus", "([I)I", "GetGetRxStatus_arrayIHandler")]
		public virtual unsafe int GetRxStatus (int[]? pRxSize)
		{
			// NewArray creates a Java array holding a copy of pRxSize. The Java method works on
			// that copy, not on the managed array.
			global::System.IntPtr native_pRxSize = global::Android.Runtime.JNIEnv.NewArray (pRxSize);
			try {
				// The argument block lives on the stack only for this call. Its length must match
				// the parameter count in the signature string.
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_pRxSize);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getRxStatus.([I)I", this, __args);
				return __rm;
			} finally {
				// Runs even if the Java call throws. It copies Java's changes back into pRxSize,
				// then deletes the local reference so repeated calls do not pile up JNI local
				// references. Both steps are skipped when pRxSize is null.
				if (pRxSize != null) {
					global::Android.Runtime.JNIEnv.CopyArray (native_pRxSize, pRxSize);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_pRxSize);
				}
				// Keeps the managed array reachable until the call and the copy-back have
				// finished.
				GC.KeepAlive (pRxSize);
			}
		}

		// signature: init()I
		[global::Android.Runtime.Register ("init", "()I", "GetInitHandler")]
		public virtual unsafe int Init ()
		{
			// init takes no parameters, so a null argument pointer is passed instead of a
			// stackalloc block.
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("init.()I", this, null);
			return __rm;
		}

		// signature: read([BI[I)I
		[global::Android.Runtime.Register ("read", "([BI[I)I", "GetRead_arrayBIarrayIHandler")]
		public virtual unsafe int Read (byte[]? buffer, int bufferSize, int[]? sizeOfRead)
		{
			// Both arrays are copied to new Java arrays before the call. bufferSize is passed
			// separately and is not derived from buffer.Length.
			global::System.IntPtr native_buffer = global::Android.Runtime.JNIEnv.NewArray (buffer);
			global::System.IntPtr native_sizeOfRead = global::Android.Runtime.JNIEnv.NewArray (sizeOfRead);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_buffer);
				__args [1] = new global::Java.Interop.JniArgumentValue (bufferSize);
				__args [2] = new global::Java.Interop.JniArgumentValue (native_sizeOfRead);
				// ([BI[I)I: byte array, int, int array, returning int, in the same order as the
				// three argument slots.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("read.([BI[I)I", this, __args);
				return __rm;
			} finally {
				// Copy-back covers buffer too, which is how data the Java method places in buffer
				// reaches the caller's array.
				if (buffer != null) {
					global::Android.Runtime.JNIEnv.CopyArray (native_buffer, buffer);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_buffer);
				}
				if (sizeOfRead != null) {
					global::Android.Runtime.JNIEnv.CopyArray (native_sizeOfRead, sizeOfRead);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_sizeOfRead);
				}
				// Both arrays are kept alive until the finally block has finished copying.
				GC.KeepAlive (buffer);
				GC.KeepAlive (sizeOfRead);
			}
		}

		// signature: reset()I
		[global::Android.Runtime.Register ("reset", "()I", "GetResetHandler")]
		public virtual unsafe int Reset ()
		{
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("reset.()I", this, null);
			return __rm;
		}

		// signature: setDrivingStrength(III)I
		[global::Android.Runtime.Register ("setDrivingStrength", "(III)I", "GetSetDrivingStrength_IIIHandler")]
		public virtual unsafe int SetDrivingStrength (int clkStrength, int ioStrength, int ssoStregth)
		{
			// Only value arguments are passed, so no Java arrays are created and no finally block
			// is needed.
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
			__args [0] = new global::Java.Interop.JniArgumentValue (clkStrength);
			__args [1] = new global::Java.Interop.JniArgumentValue (ioStrength);
			__args [2] = new global::Java.Interop.JniArgumentValue (ssoStregth);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("setDrivingStrength.(III)I", this, __args);
			return __rm;
		}

		// signature: setMode(II)I
		[global::Android.Runtime.Register ("setMode", "(II)I", "GetSetMode_IIHandler")]
		public virtual unsafe int SetMode (int cpol, int cpha)
		{
			// Two int slots in the order cpol, cpha, matching (II)I.
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [2];
			__args [0] = new global::Java.Interop.JniArgumentValue (cpol);
			__args [1] = new global::Java.Interop.JniArgumentValue (cpha);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("setMode.(II)I", this, __args);
			return __rm;
		}

		// signature: setRxQuickResponse(Z)I
		[global::Android.Runtime.Register ("setRxQuickResponse", "(Z)I", "GetSetRxQuickResponse_ZHandler")]
		public virtual unsafe int SetRxQuickResponse (bool enable)
		{
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// The bool is wrapped directly as a JNI boolean argument.
			__args [0] = new global::Java.Interop.JniArgumentValue (enable);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("setRxQuickResponse.(Z)I", this, __args);
			return __rm;
		}

		// signature: write([BI[I)I
		[global::Android.Runtime.Register ("write", "([BI[I)I", "GetWrite_arrayBIarrayIHandler")]
		public virtual unsafe int Write (byte[]? buffer, int bufferSize, int[]? sizeTransferred)
		{
			// Follows Read's pattern. buffer is copied back after the call as well, so any change
			// the Java side makes to it becomes visible to the caller.
			global::System.IntPtr native_buffer = global::Android.Runtime.JNIEnv.NewArray (buffer);
			global::System.IntPtr native_sizeTransferred = global::Android.Runtime.JNIEnv.NewArray (sizeTransferred);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [3];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_buffer);
				__args [1] = new global::Java.Interop.JniArgumentValue (bufferSize);
				__args [2] = new global::Java.Interop.JniArgumentValue (native_sizeTransferred);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("write.([BI[I)I", this, __args);
				return __rm;
			} finally {
				if (buffer != null) {
					global::Android.Runtime.JNIEnv.CopyArray (native_buffer, buffer);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_buffer);
				}
				if (sizeTransferred != null) {
					global::Android.Runtime.JNIEnv.CopyArray (native_sizeTransferred, sizeTransferred);
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_sizeTransferred);
				}
				GC.KeepAlive (buffer);
				GC.KeepAlive (sizeTransferred);
			}
		}

	}
}
