/*
 * Binds the Java D2xxManager$D2xxException, an IOException subclass, so managed code can create
 * and throw it; GetD2xxManagerInstanceOverride throws it when no UsbManager is found. Both public
 * constructors make the Java exception first and then wrap it, while the protected one wraps an
 * exception Java already created.
 */
using System;
using Android.Content;
using Android.Hardware.Usb;
using Android.Runtime;
using Java.IO;
using Java.Interop;

namespace Com.Calvolor.J2xx;

public partial class D2xxManager
{
    [Register("com/calvolor/j2xx/D2xxManager$D2xxException", DoNotGenerateAcw = true)]
    public class D2xxException : IOException
	{	
		internal static IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}
		/// <summary>
		/// Built once from the Java class name and this type; class_ref, the threshold overrides
		/// and both constructors look everything up through it.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/D2xxManager$D2xxException", typeof (global::Com.Calvolor.J2xx.D2xxManager.D2xxException));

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
		/// Wraps an existing Java exception, such as one thrown by Java that surfaces in managed
		/// code. transfer decides whether the wrapper takes over the reference.
		/// </summary>
		protected D2xxException (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}
		
		[Register (".ctor", "()V", "")]
		public unsafe D2xxException () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			// A handle already set means base construction bound this wrapper to a Java object, so
			// no second one is made.
			if (((global::Java.Lang.Throwable) this).Handle != IntPtr.Zero)
				return;
			
			JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
			SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
			_members.InstanceMethods.FinishCreateInstance ("()V", this, null);
			
		}
		
		[Register (".ctor", "(Ljava/lang/String;)V", "")]
		public unsafe D2xxException (string? ftStatusMsg) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (((global::Java.Lang.Throwable) this).Handle != IntPtr.Zero)
				return;
			
			// The message becomes a temporary Java string, passed to the Java (String) constructor
			// and deleted in finally once construction has finished or failed.
			IntPtr native_ftStatusMsg = JNIEnv.NewString (ftStatusMsg);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (native_ftStatusMsg);
				JniObjectReference __r = _members.InstanceMethods.StartCreateInstance ("(Ljava/lang/String;)V", ((object) this).GetType (), __args);
				SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
				_members.InstanceMethods.FinishCreateInstance ("(Ljava/lang/String;)V", this, __args);
			} finally {
				JNIEnv.DeleteLocalRef (native_ftStatusMsg);
			}
			
		}
	}
}
