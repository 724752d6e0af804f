/*
 * Binds the Java D2xxManager$DriverParameters object that the three-argument Open overloads of
 * D2xxManager pass to Java. Four getters read BufferNumber, MaxBufferSize, MaxTransferSize and
 * ReadTimeout from Java, and four setters write them and return Java's bool. The managed side
 * stores none of these values, so each read asks Java again. Every getter and setter also has a
 * cached delegate, a handler getter named in its Register attribute, and a static n_ method,
 * through which Java calls reach a managed subclass's override. A new object comes from the public
 * ()V constructor, and an existing one is bound through the protected handle constructor.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

public partial class D2xxManager
{
	#region Com.Calvolor.J2xx.D2xxManager.DriverParameters

    [Register("com/calvolor/j2xx/D2xxManager$DriverParameters", DoNotGenerateAcw = true)]
	public class DriverParameters : global::Java.Lang.Object
	{
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}
		/// <summary>
		/// Built once from the Java class name and this type; every call, the constructor and the
		/// threshold overrides go through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/D2xxManager$DriverParameters", typeof (global::Com.Calvolor.J2xx.D2xxManager.DriverParameters));

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override IntPtr ThresholdClass {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.Type ThresholdType {
			get {
				return _members.ManagedPeerType;
			}
		}

		/// <summary>
		/// Wraps a DriverParameters object Java already holds. transfer decides whether this
		/// wrapper takes over the reference.
		/// </summary>
		protected DriverParameters (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		[Register (".ctor", "()V", "")]
		public unsafe DriverParameters () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A non-zero handle means base construction already bound a Java object, so no second
			// one is created.
			if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
				return;

			// StartCreateInstance makes the Java object for the runtime type, SetHandle adopts its
			// local reference, and FinishCreateInstance completes the ()V constructor; the order
			// is required.
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
		}

		/// <summary>
		/// Holds the delegate for Java calls of getBufferNumber on a managed subclass. It is null
		/// until first asked for and reused afterwards.
		/// </summary>
		static Delegate? cb_getBufferNumber;
#pragma warning disable CS0169
		/// <summary>
		/// Reached only through the name in the Register attribute, hence the disabled
		/// unused-member warning. CreateDelegate wraps n_GetBufferNumber so managed exceptions
		/// return to Java instead of crossing JNI unhandled.
		/// </summary>
		static Delegate GetGetBufferNumberHandler ()
		{
			if (cb_getBufferNumber is null)
				cb_getBufferNumber = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetBufferNumber);
			return cb_getBufferNumber;
		}

		static int n_GetBufferNumber (IntPtr jnienv, IntPtr native__this)
		{
			// Finds or makes the managed peer for Java's this without taking over the reference,
			// then reads the property so a managed override answers.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.BufferNumber;
		}
#pragma warning restore CS0169

		public virtual unsafe int BufferNumber {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='getBufferNumber' and count(parameter)=0]"
			[Register ("getBufferNumber", "()I", "GetGetBufferNumberHandler")]
			get  {
				const string __id = "getBufferNumber.()I";
				try {

					// Dispatches virtually when this object is exactly DriverParameters and
					// non-virtually for a managed subclass. As a result, base.BufferNumber inside
					// an override reaches the Java getter instead of calling itself.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getMaxBufferSize;
#pragma warning disable CS0169
		static Delegate GetGetMaxBufferSizeHandler ()
		{
			if (cb_getMaxBufferSize is null)
				cb_getMaxBufferSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetMaxBufferSize);
			return cb_getMaxBufferSize;
		}

		static int n_GetMaxBufferSize (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.MaxBufferSize;
		}
#pragma warning restore CS0169

		public virtual unsafe int MaxBufferSize {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='getMaxBufferSize' and count(parameter)=0]"
			[Register ("getMaxBufferSize", "()I", "GetGetMaxBufferSizeHandler")]
			get {
				const string __id = "getMaxBufferSize.()I";
				try {

					// Read from Java on every access, with no managed copy.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getMaxTransferSize;
#pragma warning disable CS0169
		static Delegate GetGetMaxTransferSizeHandler ()
		{
			if (cb_getMaxTransferSize is null)
				cb_getMaxTransferSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetMaxTransferSize);
			return cb_getMaxTransferSize;
		}

		static int n_GetMaxTransferSize (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.MaxTransferSize;
		}
#pragma warning restore CS0169

		public virtual unsafe int MaxTransferSize {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='getMaxTransferSize' and count(parameter)=0]"
			[Register ("getMaxTransferSize", "()I", "GetGetMaxTransferSizeHandler")]
			get {
				const string __id = "getMaxTransferSize.()I";
				try {

					// getMaxTransferSize is a separate Java getter from getMaxBufferSize; the two
					// ids differ only in that name.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getReadTimeout;
#pragma warning disable CS0169
		static Delegate GetGetReadTimeoutHandler ()
		{
			if (cb_getReadTimeout is null)
				cb_getReadTimeout = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetReadTimeout);
			return cb_getReadTimeout;
		}

		static int n_GetReadTimeout (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.ReadTimeout;
		}
#pragma warning restore CS0169

		public virtual unsafe int ReadTimeout {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='getReadTimeout' and count(parameter)=0]"
			[Register ("getReadTimeout", "()I", "GetGetReadTimeoutHandler")]
			get {
				const string __id = "getReadTimeout.()I";
				try {

					// No unit is applied here; the int comes back from Java unchanged.
					return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_setBufferNumber_I;
#pragma warning disable CS0169
		static Delegate GetSetBufferNumber_IHandler ()
		{
			if (cb_setBufferNumber_I is null)
				cb_setBufferNumber_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_Z) n_SetBufferNumber_I);
			return cb_setBufferNumber_I;
		}

		static bool n_SetBufferNumber_I (IntPtr jnienv, IntPtr native__this, int number)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// The override's bool goes back to Java as the setter's result.
			return __this.SetBufferNumber (number);
		}
#pragma warning restore CS0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='setBufferNumber' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setBufferNumber", "(I)Z", "GetSetBufferNumber_IHandler")]
		public virtual unsafe bool SetBufferNumber (int number)
		{
			// (I)Z takes one int and returns a Java boolean; _members finds setBufferNumber by
			// this exact text.
			const string __id = "setBufferNumber.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (number);
				// number is passed unchecked, and Java's bool is returned as it is; the managed
				// side does not interpret it.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
			}
		}
		static Delegate? cb_setMaxBufferSize_I;
#pragma warning disable CS0169
		static Delegate GetSetMaxBufferSize_IHandler ()
		{
			if (cb_setMaxBufferSize_I is null)
				cb_setMaxBufferSize_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_Z) n_SetMaxBufferSize_I);
			return cb_setMaxBufferSize_I;
		}

		static bool n_SetMaxBufferSize_I (IntPtr jnienv, IntPtr native__this, int size)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// size is handed to the override exactly as Java sent it.
			return __this.SetMaxBufferSize (size);
		}
#pragma warning restore CS0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='setMaxBufferSize' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setMaxBufferSize", "(I)Z", "GetSetMaxBufferSize_IHandler")]
		public virtual unsafe bool SetMaxBufferSize (int size)
		{
			const string __id = "setMaxBufferSize.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (size);
				// size goes to Java unchecked, so 0 or a negative value is passed as is; the bool
				// result is not interpreted here.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_setMaxTransferSize_I;
#pragma warning disable CS0169
		static Delegate GetSetMaxTransferSize_IHandler ()
		{
			if (cb_setMaxTransferSize_I is null)
				cb_setMaxTransferSize_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_Z) n_SetMaxTransferSize_I);
			return cb_setMaxTransferSize_I;
		}

		static bool n_SetMaxTransferSize_I (IntPtr jnienv, IntPtr native__this, int size)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.SetMaxTransferSize (size);
		}
#pragma warning restore CS0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='setMaxTransferSize' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setMaxTransferSize", "(I)Z", "GetSetMaxTransferSize_IHandler")]
		public virtual unsafe bool SetMaxTransferSize (int size)
		{
			// The id names setMaxTransferSize, not setMaxBufferSize. The two differ only in that
			// word, so they must not be swapped when editing.
			const string __id = "setMaxTransferSize.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (size);
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_setReadTimeout_I;
#pragma warning disable CS0169
		static Delegate GetSetReadTimeout_IHandler ()
		{
			if (cb_setReadTimeout_I is null)
				cb_setReadTimeout_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_Z) n_SetReadTimeout_I);
			return cb_setReadTimeout_I;
		}

		static bool n_SetReadTimeout_I (IntPtr jnienv, IntPtr native__this, int timeout)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// The override's bool for the timeout is returned to Java unchanged.
			return __this.SetReadTimeout (timeout);
		}
#pragma warning restore CS0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager.DriverParameters']/method[@name='setReadTimeout' and count(parameter)=1 and parameter[1][@type='int']]"
		[Register ("setReadTimeout", "(I)Z", "GetSetReadTimeout_IHandler")]
		public virtual unsafe bool SetReadTimeout (int timeout)
		{
			const string __id = "setReadTimeout.(I)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (timeout);
				// timeout is passed unchecked, and the bool result is returned unchanged.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
			}
		}
	}

	#endregion
}
