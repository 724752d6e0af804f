/*
 * Lets managed code call a Java object that implements the Java Gpio interface, and lets Java call
 * back into a managed IGpio. Each outgoing call looks up its Java method ID on first use and keeps
 * it in an instance field. It then packs the arguments into a stack-allocated JValue buffer and
 * calls through JNIEnv on the wrapped handle. Array arguments are copied into a new Java array
 * before the call and copied back afterwards, so values the Java side writes reach the caller's
 * array. The static n_ methods work the other way: they find the managed IGpio for a Java handle,
 * run its method and copy any array back to Java.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx.Interfaces
{
	/// <summary>
	/// Wraps any Java object that implements com.calvolor.j2xx.interfaces.Gpio.
	/// </summary>
	[global::Android.Runtime.Register ("com/calvolor/j2xx/interfaces/Gpio", DoNotGenerateAcw=true)]
	internal class IGpioInvoker : global::Java.Lang.Object, IGpio {
		/// <summary>
		/// Binds the JNI type name to this class; java_class_ref, JniPeerMembers and ThresholdType
		/// all read from this one table.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/interfaces/Gpio", typeof (IGpioInvoker));

		/// <summary>
		/// Global reference to the runtime class of the wrapped object, taken in the constructor
		/// and released in Dispose; every method ID is looked up against it rather than against the
		/// interface.
		/// </summary>
		IntPtr class_ref;

		static IntPtr java_class_ref {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get { return class_ref; }
		}

		[global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Method IDs are cached per instance because they are resolved against class_ref, the
		/// concrete class of this object; zero means the ID has not been looked up yet.
		/// </summary>
		IntPtr id_getInterruptStatus_arrayZ;
		IntPtr id_init_arrayI;
		IntPtr id_read_IarrayZ;
		IntPtr id_write_IZ;

		public static new global::Com.Calvolor.J2xx.Interfaces.IGpio GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Interfaces.IGpio> (handle, transfer);
		}

		static IntPtr Validate (IntPtr handle)
		{
			// Rejects handles whose object does not implement the Java interface, so a bad cast
			// fails here, naming the Java class, rather than at the first method call.
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException ($"Unable to convert instance of type '{JNIEnv.GetClassNameFromInstance (handle)}' to type 'com.calvolor.j2xx.interfaces.Gpio'.");
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// The check keeps a second Dispose from deleting the global reference twice; zeroing
			// the field afterwards is what makes the check work.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public IGpioInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference that is valid only in the current JNI
			// frame, so it is promoted to a global reference that outlives the constructor, and
			// the local one is freed at once.
			IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (local_ref);
			JNIEnv.DeleteLocalRef (local_ref);
		}
		static Delegate? cb_getInterruptStatus_arrayZ;
#pragma warning disable 0169
		/// <summary>
		/// Builds the JNI callback delegate once and keeps it in the static field, so later calls
		/// return the same delegate.
		/// </summary>
		static Delegate GetGetInterruptStatus_arrayZHandler ()
		{
			if (cb_getInterruptStatus_arrayZ == null)
				cb_getInterruptStatus_arrayZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_GetInterruptStatus_arrayZ);
			return cb_getInterruptStatus_arrayZ;
		}

		/// <summary>
		/// Callback path from Java: wraps the incoming array without taking ownership, runs the
		/// managed method, then copies the managed array back into the Java array so the Java
		/// caller sees what was written.
		/// </summary>
		static int n_GetInterruptStatus_arrayZ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Interfaces.IGpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = (bool[]?) JNIEnv.GetArray (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (bool));
			int __ret = __this.GetInterruptStatus (p0);
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
			return __ret;
		}
#pragma warning restore 0169

		public unsafe int GetInterruptStatus (bool[] p0)
		{
			if (id_getInterruptStatus_arrayZ == IntPtr.Zero)
				id_getInterruptStatus_arrayZ = JNIEnv.GetMethodID (class_ref, "getInterruptStatus", "([Z)I");
			// The Java method works on this copy, not on p0 itself; the copy back after the call
			// is what returns any values it wrote.
			IntPtr native_p0 = JNIEnv.NewArray ((Array?) p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			var __rsval = JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_getInterruptStatus_arrayZ, __args);
			// Copy-back and release happen only when an array was passed in.
			if (p0 != null) {
				JNIEnv.CopyArray (native_p0, (Array?) p0);
				JNIEnv.DeleteLocalRef (native_p0);
			}
			return __rsval;
		}

		static Delegate? cb_init_arrayI;
#pragma warning disable 0169
		static Delegate GetInit_arrayIHandler ()
		{
			if (cb_init_arrayI == null)
				cb_init_arrayI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_Init_arrayI);
			return cb_init_arrayI;
		}

		static int n_Init_arrayI (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Interfaces.IGpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = (int[]?) JNIEnv.GetArray (native_p0, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (int));
			int __ret = __this.Init (p0);
			if (p0 != null)
				JNIEnv.CopyArray (p0, native_p0);
			return __ret;
		}
#pragma warning restore 0169

		public unsafe int Init (int[] p0)
		{
			if (id_init_arrayI == IntPtr.Zero)
				id_init_arrayI = JNIEnv.GetMethodID (class_ref, "init", "([I)I");
			// Same round trip as GetInterruptStatus: the int array goes to Java, and its contents
			// come back after the call.
			IntPtr native_p0 = JNIEnv.NewArray ((Array?) p0);
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (native_p0);
			var __rsval = JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_init_arrayI, __args);
			if (p0 != null) {
				JNIEnv.CopyArray (native_p0, (Array?) p0);
				JNIEnv.DeleteLocalRef (native_p0);
			}
			return __rsval;
		}

		static Delegate? cb_read_IarrayZ;
#pragma warning disable 0169
		static Delegate GetRead_IarrayZHandler ()
		{
			if (cb_read_IarrayZ == null)
				cb_read_IarrayZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_I) n_Read_IarrayZ);
			return cb_read_IarrayZ;
		}

		static int n_Read_IarrayZ (IntPtr jnienv, IntPtr native__this, int p0, IntPtr native_p1)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Interfaces.IGpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p1 = (bool[]?) JNIEnv.GetArray (native_p1, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (bool));
			int __ret = __this.Read (p0, p1);
			if (p1 != null)
				JNIEnv.CopyArray (p1, native_p1);
			return __ret;
		}
#pragma warning restore 0169

		public unsafe int Read (int p0, bool[] p1)
		{
			if (id_read_IarrayZ == IntPtr.Zero)
				id_read_IarrayZ = JNIEnv.GetMethodID (class_ref, "read", "(I[Z)I");
			// Only the array argument needs a Java copy; the int goes into the argument buffer as
			// it is.
			IntPtr native_p1 = JNIEnv.NewArray ((Array?) p1);
			// Argument order must match the JNI signature (I[Z)I: the int first, then the boolean
			// array.
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (native_p1);
			var __rsval = JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_read_IarrayZ, __args);
			if (p1 != null) {
				JNIEnv.CopyArray (native_p1, (Array?) p1);
				JNIEnv.DeleteLocalRef (native_p1);
			}
			return __rsval;
		}

		static Delegate? cb_write_IZ;
#pragma warning disable 0169
		static Delegate GetWrite_IZHandler ()
		{
			if (cb_write_IZ == null)
				cb_write_IZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIZ_I) n_Write_IZ);
			return cb_write_IZ;
		}

		static int n_Write_IZ (IntPtr jnienv, IntPtr native__this, int p0, bool p1)
		{
			// Both arguments are scalars, so no copying is needed and they go straight to the
			// managed Write.
			return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Interfaces.IGpio> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.Write (p0, p1);
		}
#pragma warning restore 0169

		public unsafe int Write (int p0, bool p1)
		{
			if (id_write_IZ == IntPtr.Zero)
				id_write_IZ = JNIEnv.GetMethodID (class_ref, "write", "(IZ)I");
			JValue* __args = stackalloc JValue [2];
			__args [0] = new JValue (p0);
			__args [1] = new JValue (p1);
			// With no array involved, the Java result is returned directly and nothing needs
			// releasing.
			return JNIEnv.CallIntMethod (((global::Java.Lang.Object) this).Handle, id_write_IZ, __args);
		}

	}
}
