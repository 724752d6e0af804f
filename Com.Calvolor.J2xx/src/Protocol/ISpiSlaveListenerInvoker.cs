/*
 * Wraps a Java object that implements com/calvolor/j2xx/protocol/SpiSlaveListener so .NET code can
 * call it through ISpiSlaveListener. The constructor checks that the handle is an instance of that
 * interface, then keeps a global reference to the object's concrete Java class. OnDataReceived
 * looks up its method ID on that class once per instance and calls it through JNI. Dispose
 * releases the class reference. The static n_ method runs the other direction, routing a call from
 * Java to a managed ISpiSlaveListener.
 */
using Android.Runtime;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Com.Calvolor.J2xx.Protocol
{
	[global::Android.Runtime.Register ("com/calvolor/j2xx/protocol/SpiSlaveListener", DoNotGenerateAcw=true)]
	internal class ISpiSlaveListenerInvoker : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener {
		static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/protocol/SpiSlaveListener", typeof (ISpiSlaveListenerInvoker));

		/// <summary>
		/// Refers to the interface class, not the object's class. Only Validate uses it, for the
		/// instance check.
		/// </summary>
		static IntPtr java_class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override IntPtr ThresholdClass {
			// Returns the object's concrete class captured in the constructor, not the interface
			// class.
			get { return class_ref; }
		}

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		[EditorBrowsable (EditorBrowsableState.Never)]
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// A global reference to the runtime class of the wrapped object. It is zero after Dispose.
		/// </summary>
		IntPtr class_ref;

		public static new global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener? GetObject (IntPtr handle, JniHandleOwnership transfer)
		{
			return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener> (handle, transfer);
		}

		/// <summary>
		/// Runs before the base constructor. A handle whose Java class does not implement
		/// SpiSlaveListener throws InvalidCastException naming its actual class, and no wrapper is
		/// created.
		/// </summary>
		static IntPtr Validate (IntPtr handle)
		{
			if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
				throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
						JNIEnv.GetClassNameFromInstance (handle), "com.calvolor.j2xx.protocol.SpiSlaveListener"));
			return handle;
		}

		protected override void Dispose (bool disposing)
		{
			// Deletes the global reference only once. Zeroing the field afterwards makes a second
			// Dispose skip the delete.
			if (this.class_ref != IntPtr.Zero)
				JNIEnv.DeleteGlobalRef (this.class_ref);
			this.class_ref = IntPtr.Zero;
			base.Dispose (disposing);
		}

		public ISpiSlaveListenerInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
		{
			// GetObjectClass returns a local reference. It is promoted to a global reference so it
			// outlives the current JNI frame, then the local reference is freed.
			var type = JNIEnv.GetObjectClass (Handle);
			class_ref = JNIEnv.NewGlobalRef (type);
			JNIEnv.DeleteLocalRef (type);
		}

		private static Delegate? cb_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_;
#pragma warning disable 0169
		private static Delegate GetOnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_Handler ()
		{
			if (cb_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_ == null)
				cb_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_);
			return cb_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_;
		}

		private static bool n_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
			var p0 = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent> (native_p0, JniHandleOwnership.DoNotTransfer)!;
			return __this.OnDataReceived (p0);
		}
#pragma warning restore 0169

		/// <summary>
		/// The cached method ID for this instance. It is zero until the first OnDataReceived call.
		/// </summary>
		IntPtr id_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_;
		public unsafe bool OnDataReceived (global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent p0)
		{
			if (id_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_ == IntPtr.Zero)
				id_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_ = JNIEnv.GetMethodID (class_ref, "OnDataReceived", "(Lcom/calvolor/j2xx/protocol/SpiSlaveResponseEvent;)Z");
			JValue* __args = stackalloc JValue [1];
			__args [0] = new JValue (p0);
			// Calls the method on the wrapped object's handle and returns the Java boolean it
			// reports.
			var __rm = JNIEnv.CallBooleanMethod  (((global::Java.Lang.Object) this).Handle, id_OnDataReceived_Lcom_calvolor_j2xx_protocol_SpiSlaveResponseEvent_, __args);
			return __rm;
		}

	}
}
