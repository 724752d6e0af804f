/*
 * Exposes a Java GPIO class to C# as a peer type whose four int-returning calls cross the JNI
 * boundary in both directions. A call made from C# packs its arguments into a JniArgumentValue
 * block and invokes the Java method by name and JNI signature through the shared _members table.
 * When Java invokes one of these methods on the peer, the delegate built by the matching
 * Get...Handler routes the call to an n_ method, which looks up the managed instance and calls the
 * virtual method. Array parameters serve as outputs, so both paths copy array contents back to the
 * caller's side once the call returns.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx.Ft4222 {
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_Gpio']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/ft4222/FT_4222_Gpio", DoNotGenerateAcw=true)]
	public class FT_4222_Gpio : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Interfaces.IGpio {
		/// <summary>
		/// One cached delegate per Java method; each stays null until its handler first runs and is
		/// reused for every later call from Java.
		/// </summary>
		static Delegate? cb_getInterruptStatus_arrayZ;
		static Delegate? cb_init_arrayI;
		static Delegate? cb_read_IarrayZ;
		static Delegate? cb_write_IZ;
#pragma warning disable 0169
		/// <summary>
		/// This method is named as the connector in the Register attribute of GetInterruptStatus,
		/// so its name must stay in step with that string. The delegate is built once and then kept
		/// in the static field.
		/// </summary>
		static Delegate GetGetInterruptStatus_arrayZHandler ()
		{
			if (cb_getInterruptStatus_arrayZ == null)
				cb_getInterruptStatus_arrayZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetInterruptStatus_arrayZ);
			return cb_getInterruptStatus_arrayZ;
		}

		/// <summary>
		/// Entry point when Java calls getInterruptStatus on this peer. The handles are only
		/// borrowed (DoNotTransfer), the Java boolean array is copied into a new managed array, and
		/// the virtual call may land in a C# override.
		/// </summary>
		static int n_GetInterruptStatus_arrayZ (IntPtr jnienv, IntPtr native__this, IntPtr native_bValue)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Boolean[]? bValue = (global::System.Boolean[]?) JNIEnv.GetArray (native_bValue, JniHandleOwnership.DoNotTransfer, typeof (global::System.Boolean));
			int __ret = __this.GetInterruptStatus (bValue);
			// Writes made by the managed method reach the Java caller only through this copy back
			// into the original Java array. A null array has nothing to copy.
			if (bValue != null)
				JNIEnv.CopyArray (bValue, native_bValue);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_Gpio']/method[@name='getInterruptStatus' and count(parameter)=1 and parameter[1][@type='boolean[]']]"
		[Register ("getInterruptStatus", "([Z)I", "GetGetInterruptStatus_arrayZHandler")]
		public unsafe virtual int GetInterruptStatus (bool[]? bValue)
		{
			// Java receives a new Java array built from bValue, not bValue itself, so any results
			// must be copied back in the finally block.
			IntPtr native_bValue = JNIEnv.NewArray (bValue);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_bValue);
				// The id is the Java method name, a dot, and the JNI descriptor. "([Z)I" means one
				// boolean array in and an int out, and a mismatch in either part makes the lookup
				// fail.
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getInterruptStatus.([Z)I", this, __args);
				return __rm;
			} finally {
				// The contents are copied before the local reference is deleted because that
				// reference must still be valid while it is read. This block runs both on success
				// and when the Java call throws.
				if (bValue != null) {
					JNIEnv.CopyArray (native_bValue, bValue);
					JNIEnv.DeleteLocalRef (native_bValue);
				}
				// Keeps bValue reachable until the Java call and the copy-back have finished.
				global::System.GC.KeepAlive (bValue);
			}
		}

#pragma warning disable 0169
		static Delegate GetInit_arrayIHandler ()
		{
			if (cb_init_arrayI == null)
				cb_init_arrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_Init_arrayI);
			return cb_init_arrayI;
		}

		/// <summary>
		/// Follows the same steps as n_GetInterruptStatus_arrayZ, but for an int array with
		/// descriptor "([I)I".
		/// </summary>
		static int n_Init_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_gpio)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int[]? gpio = (int[]?) JNIEnv.GetArray (native_gpio, JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Init (gpio);
			if (gpio != null)
				JNIEnv.CopyArray (gpio, native_gpio);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_Gpio']/method[@name='init' and count(parameter)=1 and parameter[1][@type='int[]']]"
		[Register ("init", "([I)I", "GetInit_arrayIHandler")]
		public unsafe virtual int Init (int[]? gpio)
		{
			// gpio travels to Java as a copy, and whatever Java writes into it returns to the
			// caller's array in the finally block, so that array also carries output.
			IntPtr native_gpio = JNIEnv.NewArray (gpio);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_gpio);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("init.([I)I", this, __args);
				return __rm;
			} finally {
				if (gpio != null) {
					JNIEnv.CopyArray (native_gpio, gpio);
					JNIEnv.DeleteLocalRef (native_gpio);
				}
				global::System.GC.KeepAlive (gpio);
			}
		}

#pragma warning disable 0169
		static Delegate GetRead_IarrayZHandler ()
		{
			if (cb_read_IarrayZ == null)
				cb_read_IarrayZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_I) n_Read_IarrayZ);
			return cb_read_IarrayZ;
		}

		/// <summary>
		/// portNum arrives as a plain int and needs no conversion; only the boolean array is
		/// marshalled and copied back.
		/// </summary>
		static int n_Read_IarrayZ (IntPtr jnienv, IntPtr native__this, int portNum, IntPtr native_bValue)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			global::System.Boolean[]? bValue = (global::System.Boolean[]?) JNIEnv.GetArray (native_bValue, JniHandleOwnership.DoNotTransfer, typeof (global::System.Boolean));
			int __ret = __this.Read (portNum, bValue);
			if (bValue != null)
				JNIEnv.CopyArray (bValue, native_bValue);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_Gpio']/method[@name='read' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='boolean[]']]"
		[Register ("read", "(I[Z)I", "GetRead_IarrayZHandler")]
		public unsafe virtual int Read (int portNum, bool[]? bValue)
		{
			IntPtr native_bValue = JNIEnv.NewArray (bValue);
			try {
				// The slot order must match "(I[Z)I": slot 0 holds the int port and slot 1 holds
				// the array handle.
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (portNum);
				__args [1] = new JniArgumentValue (native_bValue);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("read.(I[Z)I", this, __args);
				return __rm;
			} finally {
				if (bValue != null) {
					JNIEnv.CopyArray (native_bValue, bValue);
					JNIEnv.DeleteLocalRef (native_bValue);
				}
				global::System.GC.KeepAlive (bValue);
			}
		}

#pragma warning disable 0169
		static Delegate GetWrite_IZHandler ()
		{
			if (cb_write_IZ == null)
				cb_write_IZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIZ_I) n_Write_IZ);
			return cb_write_IZ;
		}

		/// <summary>
		/// There are no arrays here, so nothing is copied back; the JNI boolean arrives already as
		/// a bool.
		/// </summary>
		static int n_Write_IZ (IntPtr jnienv, IntPtr native__this, int portNum, bool bValue)
		{
			global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Ft4222.FT_4222_Gpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			int __ret = __this.Write (portNum, bValue);
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.ft4222']/class[@name='FT_4222_Gpio']/method[@name='write' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='boolean']]"
		[Register ("write", "(IZ)I", "GetWrite_IZHandler")]
		public unsafe virtual int Write (int portNum, bool bValue)
		{
			// With only value arguments there are no local references to release, which is why
			// this method has no try/finally.
			const string __id = "write.(IZ)I";
			JniArgumentValue* __args = stackalloc JniArgumentValue [2];
			__args [0] = new JniArgumentValue (portNum);
			__args [1] = new JniArgumentValue (bValue);
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			return __rm;
		}
		/// <summary>
		/// Binds this C# type to its Java class path. Every id string used above is resolved
		/// against this table, and so are the class handle and threshold members below.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/ft4222/FT_4222_Gpio", typeof (FT_4222_Gpio));

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Tracked by https://github.com/xamarin/xamarin-android/issues/8724")]
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2026:RequiresUnreferencedCode", Justification = "Tracked by https://github.com/xamarin/xamarin-android/issues/8724")]
			get { return _members; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "Tracked by https://github.com/xamarin/xamarin-android/issues/8724")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Both threshold members read from _members: this one returns the Java class handle,
			// and ThresholdType returns the managed type registered with it.
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2072:UnrecognizedReflectionPattern", Justification = "Tracked by https://github.com/xamarin/xamarin-android/issues/8724")]
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		[global::System.Diagnostics.CodeAnalysis.SuppressMessage ("Trimming", "IL2067:UnrecognizedReflectionPattern", Justification = "Tracked by https://github.com/xamarin/xamarin-android/issues/8724")]
		protected FT_4222_Gpio (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
	}
}
