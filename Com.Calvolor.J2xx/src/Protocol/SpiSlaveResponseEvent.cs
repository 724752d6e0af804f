/*
 * Binds a Java subclass of SpiSlaveEvent that carries an int response code in addition to the
 * inherited fields. Its constructor takes that code as the second argument, where the base takes
 * the boolean sync flag, so it targets a different Java constructor signature. Public constants
 * name the response codes and one event type. ResponseCode can be read, and a managed subclass can
 * override it, but this type exposes no way to change it after construction.
 */
using System;
using Android.Runtime;

namespace Com.Calvolor.J2xx.Protocol
{
    [global::Android.Runtime.Register("com/calvolor/j2xx/protocol/SpiSlaveResponseEvent", DoNotGenerateAcw = true)]
    public class SpiSlaveResponseEvent : global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent
    {

        /// <summary>
        /// Public response-code values: Ok 0, DataCorrupted 1, IoError 2, Reset 3. Because they are
        /// const, their values are compiled into the code that uses them.
        /// </summary>
        [global::Android.Runtime.Register("DATA_CORRUPTED")]
        public const int DataCorrupted = (int)1;

        [global::Android.Runtime.Register("IO_ERROR")]
        public const int IoError = (int)2;

        [global::Android.Runtime.Register("OK")]
        public const int Ok = (int)0;

        [global::Android.Runtime.Register("RESET")]
        public const int Reset = (int)3;

        /// <summary>
        /// ResSlaveRead is an event-type value, not a response code; it is 3, the same number as
        /// ReqSlaveRead in SpiSlaveRequestEvent.
        /// </summary>
        [global::Android.Runtime.Register("RES_SLAVE_READ")]
        public const int ResSlaveRead = (int)3;

        /// <summary>
        /// A lookup table for this subclass's own Java class, separate from the base table and from
        /// the request class table.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/protocol/SpiSlaveResponseEvent", typeof(SpiSlaveResponseEvent));

        internal static new IntPtr class_ref
        {
            get => _members.JniPeerType.PeerReference.Handle;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            get => _members;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override IntPtr ThresholdClass
        {
            get => _members.JniPeerType.PeerReference.Handle;
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.Type ThresholdType
        {
            get => _members.ManagedPeerType;
        }

        /// <summary>
        /// Wraps an existing Java reference with no new Java object; also used by the runtime when
        /// Java hands over an instance of this class.
        /// </summary>
        protected SpiSlaveResponseEvent(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference,
            transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveResponseEvent']/constructor[@name='SpiSlaveResponseEvent' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='int'] and parameter[3][@type='java.lang.Object'] and parameter[4][@type='java.lang.Object'] and parameter[5][@type='java.lang.Object']]"
        [global::Android.Runtime.Register(".ctor", "(IILjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", "")]
        public unsafe SpiSlaveResponseEvent(int iEventType, int responseCode, global::Java.Lang.Object? pArg0, global::Java.Lang.Object? pArg1, global::Java.Lang.Object? pArg2) : base(
            IntPtr.Zero,
            JniHandleOwnership.DoNotTransfer)
        {
            // As in the other constructors, chaining to the base with IntPtr.Zero leaves the Java
            // object unmade until the code below runs, and a handle that is already set means
            // construction started from the Java side.
            if (((global::Java.Interop.IJavaPeerable)this).PeerReference.Handle != IntPtr.Zero)
                return;

            try
            {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue[5];
                __args[0] = new global::Java.Interop.JniArgumentValue(iEventType);
                // The second slot is an int, giving the (IILjava…) signature; passing a bool here
                // would not match any constructor on this Java class.
                __args[1] = new global::Java.Interop.JniArgumentValue(responseCode);
                __args[2] = new global::Java.Interop.JniArgumentValue((pArg0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg0).Handle);
                __args[3] = new global::Java.Interop.JniArgumentValue((pArg1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg1).Handle);
                __args[4] = new global::Java.Interop.JniArgumentValue((pArg2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg2).Handle);
                // Uses the (II…) signature through this class's _members; SetHandle must run
                // before FinishCreateInstance so the peer is bound while the Java constructor
                // runs.
                var __r = _members.InstanceMethods.StartCreateInstance("(IILjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", ((object)this).GetType(), __args);
                SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
                _members.InstanceMethods.FinishCreateInstance("(IILjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", this, __args);
            }
            finally
            {
                global::System.GC.KeepAlive(pArg0);
                global::System.GC.KeepAlive(pArg1);
                global::System.GC.KeepAlive(pArg2);
            }
        }

        /// <summary>
        /// Cached delegate for the getResponseCode callback. Because only a getter is bound, there
        /// is no matching setter callback.
        /// </summary>
        static global::System.Delegate? cb_getResponseCode;
        static global::System.Delegate GetGetResponseCodeHandler()
        {
            if (cb_getResponseCode == null)
                cb_getResponseCode = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_I)n_GetResponseCode);
            return cb_getResponseCode;
        }

        /// <summary>
        /// Called from Java when a managed subclass overrides ResponseCode; it returns the int from
        /// the virtual property directly.
        /// </summary>
        static int n_GetResponseCode(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.ResponseCode;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveResponseEvent']/method[@name='getResponseCode' and count(parameter)=0]"
        public virtual unsafe int ResponseCode
        {
            // The property has a getter only. The code is set through the constructor, and the
            // inherited Sync property is still present on this type.
            [global::Android.Runtime.Register("getResponseCode", "()I", "GetGetResponseCodeHandler")]
            get
            {
                const string __id = "getResponseCode.()I";
                return _members.InstanceMethods.InvokeVirtualInt32Method(__id, this, null);
            }
        }

    }
}
