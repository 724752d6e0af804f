/*
 * Exposes the Java class com/calvolor/j2xx/protocol/FT_Spi_Slave to .NET code. Each public or
 * protected member packs its arguments into JNI values and forwards the call through the shared
 * _members table to the Java object. The static n_ methods run the other way: they turn a call
 * made on the Java side back into the managed virtual member, so a managed override can answer it.
 * The constructor must create the Java peer before any other member is used, because every call
 * goes through Handle. Write copies the caller's byte array into a Java array and copies it back
 * afterwards, so bytes changed on the Java side reach the caller's buffer.
 */
using Android.Runtime;
using Com.Calvolor.J2xx.Interfaces;
using Java.Interop;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Com.Calvolor.J2xx.Protocol
{
    /// <summary>
    /// DoNotGenerateAcw=true means no Android callable wrapper is produced for this type, because
    /// the Java class already exists.
    /// </summary>
    [global::Android.Runtime.Register("com/calvolor/j2xx/protocol/FT_Spi_Slave", DoNotGenerateAcw=true)]
    public class FT_Spi_Slave : global::Com.Calvolor.J2xx.Protocol.SpiSlaveThread {
        /// <summary>
        /// Hides the inherited class_ref so that code using this type resolves against the
        /// FT_Spi_Slave Java class rather than the Java class of its base type.
        /// </summary>
        internal static new IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get {return _members;}
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Wraps an existing Java object. The transfer argument decides whether this wrapper takes
        /// over the passed reference or leaves it with the caller.
        /// </summary>
        protected FT_Spi_Slave (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/constructor[@name='FT_Spi_Slave' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.interfaces.SpiSlave']]"
        [Register (".ctor", "(Lcom/calvolor/j2xx/interfaces/SpiSlave;)V", "")]
        public unsafe FT_Spi_Slave (global::Com.Calvolor.J2xx.Interfaces.ISpiSlave pSlaveInterface) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // The JNI signature of the Java constructor: one SpiSlave argument and a void return.
            const string __id = "(Lcom/calvolor/j2xx/interfaces/SpiSlave;)V";

            // The base constructor received IntPtr.Zero, so Handle is non-zero here only if a Java
            // object is already bound to this instance. In that case no second Java object is
            // created.
            if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
                return;

            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // A null interface is passed as a null Java reference; otherwise its Handle is
                // passed.
                __args [0] = new JniArgumentValue ((pSlaveInterface == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pSlaveInterface).Handle);
                // Passing GetType() rather than typeof(FT_Spi_Slave) lets a managed subclass get
                // an instance of its own Java peer class.
                var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
                // This wrapper takes ownership of the local reference returned by
                // StartCreateInstance.
                SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
                // Runs the Java constructor with the argument array, only after the handle has
                // been set, so calls back into managed code during construction can find this
                // instance.
                _members.InstanceMethods.FinishCreateInstance (__id, this, __args);
            } finally {
                // Keeps the managed listener wrapper reachable until the Java constructor has
                // returned, so the collector can't release its handle in the middle of the call.
                GC.KeepAlive (pSlaveInterface);
            }
        }

        /// <summary>
        /// A single table per class that caches the Java class reference and method IDs for every
        /// call below.
        /// </summary>
        static readonly JniPeerMembers _members =  new XAPeerMembers ("com/calvolor/j2xx/protocol/FT_Spi_Slave", typeof (FT_Spi_Slave));
        /// <summary>
        /// Holds the marshalling delegate for close. It is built on first request and reused after
        /// that.
        /// </summary>
        static Delegate? cb_close;
#pragma warning disable 0169
        /// <summary>
        /// The Register attribute on Close names this method. The runtime calls it when it binds
        /// Java's close to managed code, and it returns the delegate that leads into n_Close.
        /// </summary>
        static Delegate GetCloseHandler ()
        {
            if (cb_close == null)
                cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Close);
            return cb_close;
        }

        /// <summary>
        /// Entry point from Java. It gets the managed wrapper for native__this without taking over
        /// the reference, then calls Close virtually, so a managed override runs if there is one.
        /// </summary>
        static int n_Close (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.Close ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='close' and count(parameter)=0]"
        [Register ("close", "()I", "GetCloseHandler")]
        public virtual unsafe int Close ()
        {
            // The method name followed by its JNI signature: no parameters and an int result.
            const string __id = "close.()I";
            // Passes null as the argument array because close takes no parameters. The Java int
            // comes back unchanged.
            return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
        }

        static Delegate? cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
#pragma warning disable 0169
        static Delegate GetIsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler ()
        {
            if (cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ == null)
                cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_);
            return cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
        }

        /// <summary>
        /// Both the instance and the event are wrapped without taking over their references. A null
        /// Java event gives a null pEvent; the trailing ! only silences nullable analysis and does
        /// not check the value.
        /// </summary>
        static bool n_IsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_pEvent)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var pEvent = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent> (native_pEvent, JniHandleOwnership.DoNotTransfer)!;
            return __this.IsTerminateEvent (pEvent);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='isTerminateEvent' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveEvent']]"
        [Register ("isTerminateEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", "GetIsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected override unsafe bool IsTerminateEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent pEvent)
        {
            // The JNI signature takes one SpiSlaveEvent and returns a boolean (Z).
            const string __id = "isTerminateEvent.(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // A null event is sent to Java as a null reference.
                __args [0] = new JniArgumentValue ((pEvent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pEvent).Handle);
                return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
            } finally {
                // Keeps the event wrapper alive until the Java call returns, so its handle stays
                // valid for the whole call.
                GC.KeepAlive (pEvent);
            }
        }

        static Delegate? cb_open;
#pragma warning disable 0169
        static Delegate GetOpenHandler ()
        {
            if (cb_open == null)
                cb_open = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_Open);
            return cb_open;
        }

        /// <summary>
        /// Java-to-managed entry point for open. It resolves the wrapper for native__this and
        /// dispatches to Open virtually.
        /// </summary>
        static int n_Open (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.Open ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='open' and count(parameter)=0]"
        [Register ("open", "()I", "GetOpenHandler")]
        public virtual unsafe int Open ()
        {
            const string __id = "open.()I";
            // The call takes no arguments; the int returned by the Java open method is passed
            // straight back.
            return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
        }

        static Delegate? cb_pollData;
#pragma warning disable 0169
        static Delegate GetPollDataHandler ()
        {
            if (cb_pollData == null)
                cb_pollData = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_PollData);
            return cb_pollData;
        }

        /// <summary>
        /// Java-to-managed entry point for pollData. It returns whatever the managed PollData
        /// override reports.
        /// </summary>
        static bool n_PollData (IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.PollData ();
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='pollData' and count(parameter)=0]"
        [Register ("pollData", "()Z", "GetPollDataHandler")]
        protected override unsafe bool PollData ()
        {
            const string __id = "pollData.()Z";
            // No arguments are passed; the Java boolean result is returned as is.
            return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
        }

        static Delegate? cb_registerSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_;
#pragma warning disable 0169
        static Delegate GetRegisterSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_Handler ()
        {
            if (cb_registerSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_ == null)
                cb_registerSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RegisterSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_);
            return cb_registerSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_;
        }

        /// <summary>
        /// Wraps the Java listener for the managed call without taking over its reference. A null
        /// Java listener arrives as null.
        /// </summary>
        static void n_RegisterSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_ (IntPtr jnienv, IntPtr native__this, IntPtr native_pListener)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var pListener = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener> (native_pListener, JniHandleOwnership.DoNotTransfer)!;
            __this.RegisterSpiSlaveListener (pListener);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='registerSpiSlaveListener' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveListener']]"
        [Register ("registerSpiSlaveListener", "(Lcom/calvolor/j2xx/protocol/SpiSlaveListener;)V", "GetRegisterSpiSlaveListener_Lcom_calvolor_j2xx_protocol_SpiSlaveListener_Handler")]
        public virtual unsafe void RegisterSpiSlaveListener (global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener pListener)
        {
            const string __id = "registerSpiSlaveListener.(Lcom/calvolor/j2xx/protocol/SpiSlaveListener;)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // A null listener is sent to Java as a null reference.
                __args [0] = new JniArgumentValue ((pListener == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pListener).Handle);
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                // Keeps the listener wrapper reachable until registration on the Java side has
                // returned.
                GC.KeepAlive (pListener);
            }
        }

        static Delegate? cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
#pragma warning disable 0169
        static Delegate GetRequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler ()
        {
            if (cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ == null)
                cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_);
            return cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
        }

        /// <summary>
        /// Java-to-managed entry point for requestEvent. The event is wrapped without taking over
        /// its reference before being handed to the managed RequestEvent.
        /// </summary>
        static void n_RequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_pEvent)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var pEvent = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent> (native_pEvent, JniHandleOwnership.DoNotTransfer)!;
            __this.RequestEvent (pEvent);
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='requestEvent' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveEvent']]"
        [Register ("requestEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)V", "GetRequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected override unsafe void RequestEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent pEvent)
        {
            const string __id = "requestEvent.(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)V";
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue ((pEvent == null) ? IntPtr.Zero : ((global::Java.Lang.Object) pEvent).Handle);
                // The call returns nothing, so any effect of requestEvent happens on the Java
                // side.
                _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
            } finally {
                GC.KeepAlive (pEvent);
            }
        }

        static Delegate? cb_write_arrayB;
#pragma warning disable 0169
        static Delegate GetWrite_arrayBHandler ()
        {
            if (cb_write_arrayB == null)
                cb_write_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_Write_arrayB);
            return cb_write_arrayB;
        }

        /// <summary>
        /// The incoming Java byte[] is copied into a new managed array before being handed to
        /// Write. A null Java array gives a null wrBuf.
        /// </summary>
        static int n_Write_arrayB (IntPtr jnienv, IntPtr native__this, IntPtr native_wrBuf)
        {
            var __this = global::Java.Lang.Object.GetObject<FT_Spi_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var wrBuf = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_wrBuf, JniHandleOwnership.DoNotTransfer, typeof (byte));
            // Dispatches virtually, so a managed override of Write receives the copied array.
            int __ret = __this.Write (wrBuf);
            // Copies the managed array back into the Java array, so changes the override makes
            // reach the Java caller. This step is skipped when the array is null.
            if (wrBuf != null)
                global::Android.Runtime.JNIEnv.CopyArray (wrBuf, native_wrBuf);
            return __ret;
        }
#pragma warning restore 0169

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='FT_Spi_Slave']/method[@name='write' and count(parameter)=1 and parameter[1][@type='byte[]']]"
        [Register ("write", "([B)I", "GetWrite_arrayBHandler")]
        public virtual unsafe int Write (byte[] wrBuf)
        {
            const string __id = "write.([B)I";
            // Creates a Java byte[] holding a copy of wrBuf. For example, a 4-byte buffer becomes
            // a 4-element Java array that the Java write method receives.
            IntPtr native_wrBuf = global::Android.Runtime.JNIEnv.NewArray (wrBuf);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_wrBuf);
                // Returns the int reported by the Java write method.
                return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
            } finally {
                // Copy-back and cleanup happen only for a non-null buffer. In the 4-byte example,
                // the four Java bytes are copied back into wrBuf, then the local reference is
                // deleted so repeated writes don't pile up local references.
                if (wrBuf != null) {
                    global::Android.Runtime.JNIEnv.CopyArray (native_wrBuf, wrBuf);
                    global::Android.Runtime.JNIEnv.DeleteLocalRef (native_wrBuf);
                }
                // Keeps wrBuf reachable until the copy-back has finished.
                GC.KeepAlive (wrBuf);
            }
        }
    }
}
