/*
 * Binds an abstract Java thread class so that managed subclasses can supply its polling and event
 * methods. Java calls isTerminateEvent, pollData, requestEvent and sendMessage through the static
 * n_ callbacks. Each callback finds the managed SpiSlaveThread for the Java handle and runs its
 * override. In the other direction, SendMessage invokes the Java method. SpiSlaveThreadInvoker
 * forwards the three abstract methods to Java for wrapped Java instances that have no managed
 * subclass. The three integer constants mirror the Java THREAD_ fields.
 */
using Android.Runtime;
using Java.Interop;
using System;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;

namespace Com.Calvolor.J2xx.Protocol
{
    [global::Android.Runtime.Register ("com/calvolor/j2xx/protocol/SpiSlaveThread", DoNotGenerateAcw=true)]
    public abstract class SpiSlaveThread : global::Java.Lang.Thread {
        /// <summary>
        /// The constants mirror the Java state values: 0 is ThreadInit, 1 is ThreadRunning and 2 is
        /// ThreadDestoryed. Being C# constants, they are compiled into callers, so callers must be
        /// rebuilt if the Java values change.
        /// </summary>
        [global::Android.Runtime.Register ("THREAD_DESTORYED")]
        public const int ThreadDestoryed = (int) 2;

        [global::Android.Runtime.Register ("THREAD_INIT")]
        public const int ThreadInit = (int) 0;

        [global::Android.Runtime.Register ("THREAD_RUNNING")]
        public const int ThreadRunning = (int) 1;

        /// <summary>
        /// Shared peer-member table for the Java class; the class handle, ThresholdClass and every
        /// constructor and method call made from this class go through it.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/protocol/SpiSlaveThread", typeof (SpiSlaveThread));

        /// <summary>
        /// Handle of the Java class itself, not of an instance; ThresholdClass returns the same
        /// handle.
        /// </summary>
        internal static new IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Wraps an existing Java object handle; transfer decides whether this wrapper takes over
        /// the reference.
        /// </summary>
        protected SpiSlaveThread (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        static Delegate? cb_pollData;
#pragma warning disable 0169
        /// <summary>
        /// Creates the JNI delegate for pollData once and reuses it; the Register attribute on
        /// PollData names this method, which is how Java calls reach a managed override.
        /// </summary>
        static Delegate GetPollDataHandler ()
        {
            if (cb_pollData == null)
                cb_pollData = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_PollData);
            return cb_pollData;
        }

        /// <summary>
        /// Finds the managed instance for the Java object without taking ownership of the handle,
        /// and returns its PollData result to Java.
        /// </summary>
        static bool n_PollData (IntPtr jnienv, IntPtr native__this)
        {
            return global::Java.Lang.Object.GetObject<SpiSlaveThread> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!.PollData ();
        }
#pragma warning restore 0169

        static Delegate? cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
#pragma warning disable 0169
        static Delegate GetIsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler ()
        {
            if (cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ == null)
                cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_);
            return cb_isTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
        }

        /// <summary>
        /// Wraps the Java event argument without taking ownership, then hands the override's
        /// boolean result back to Java.
        /// </summary>
        static bool n_IsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<SpiSlaveThread> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent> (native_p0, JniHandleOwnership.DoNotTransfer);
            bool __ret = __this.IsTerminateEvent (p0);
            return __ret;
        }
#pragma warning restore 0169

        static Delegate? cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
#pragma warning disable 0169
        static Delegate GetRequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler ()
        {
            if (cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ == null)
                cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_RequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_);
            return cb_requestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
        }

        /// <summary>
        /// Same pattern as the boolean callbacks, except that nothing is returned to Java.
        /// </summary>
        static void n_RequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_p0)
        {
            var __this = global::Java.Lang.Object.GetObject<SpiSlaveThread> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var p0 = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent> (native_p0, JniHandleOwnership.DoNotTransfer);
            __this.RequestEvent (p0);
        }
#pragma warning restore 0169

        static Delegate? cb_sendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
#pragma warning disable 0169
        static Delegate GetSendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler ()
        {
            if (cb_sendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ == null)
                cb_sendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_SendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_);
            return cb_sendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_;
        }

        /// <summary>
        /// Lets a managed override of SendMessage answer calls that Java makes on this object.
        /// </summary>
        static bool n_SendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_ (IntPtr jnienv, IntPtr native__this, IntPtr native_e)
        {
            var __this = global::Java.Lang.Object.GetObject<SpiSlaveThread> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var e = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent> (native_e, JniHandleOwnership.DoNotTransfer);
            bool __ret = __this.SendMessage (e);
            return __ret;
        }
#pragma warning restore 0169

        /// <summary>
        /// When a handle is already set, the constructor does nothing. Otherwise it creates the
        /// Java object through the peer members, adopts the returned local reference and then
        /// finishes construction, which ties the managed and Java objects together.
        /// </summary>
        [global::Android.Runtime.Register (".ctor", "()V", "")]
        public unsafe SpiSlaveThread () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // Stops a second Java instance from being created when this object already has a
            // handle.
            if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
                return;

            // StartCreateInstance, SetHandle and FinishCreateInstance must run in this order, so
            // the handle is in place before construction finishes.
            global::Java.Interop.JniObjectReference builder = _members.InstanceMethods.StartCreateInstance ("()V", ((object) this).GetType (), null);
            SetHandle (builder.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance ("()V", this, null);
        }

        [global::Android.Runtime.Register ("isTerminateEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", "GetIsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected abstract bool IsTerminateEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent p0);

        [global::Android.Runtime.Register ("pollData", "()Z", "GetPollDataHandler")]
        protected abstract bool PollData ();

        [global::Android.Runtime.Register ("requestEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)V", "GetRequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected abstract void RequestEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent p0);

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveThread']/method[@name='sendMessage' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveEvent']]"
        [global::Android.Runtime.Register ("sendMessage", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", "GetSendMessage_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        public virtual unsafe bool SendMessage (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent e)
        {
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                // A null event is passed to Java as a zero handle, which is a null reference.
                __args [0] = new JniArgumentValue ((e == null) ? IntPtr.Zero : ((global::Java.Lang.Object) e).Handle);
                return _members.InstanceMethods.InvokeVirtualBooleanMethod ("sendMessage.(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", this, __args);
            } finally {
                // Keeps e reachable, and so its Java object alive, until the JNI call has
                // returned.
                GC.KeepAlive (e);
            }
        }

    }

    /// <summary>
    /// Wraps Java instances of the abstract class that have no managed subclass and forwards each
    /// abstract method to the Java object's own implementation.
    /// </summary>
    [global::Android.Runtime.Register ("com/calvolor/j2xx/protocol/SpiSlaveThread", DoNotGenerateAcw=true)]
    internal class SpiSlaveThreadInvoker : SpiSlaveThread {
        public SpiSlaveThreadInvoker (IntPtr handle, JniHandleOwnership transfer) : base (handle, transfer) {}

        /// <summary>
        /// A separate peer-member table keyed to this invoker type, so ThresholdType reports the
        /// invoker rather than the abstract base.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/protocol/SpiSlaveThread", typeof (SpiSlaveThreadInvoker));

        [global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        [global::System.Diagnostics.DebuggerBrowsableAttribute (global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsableAttribute (global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveThread']/method[@name='isTerminateEvent' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveEvent']]"
        [global::Android.Runtime.Register ("isTerminateEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", "GetIsTerminateEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected override unsafe bool IsTerminateEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent p0)
        {
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                // Runs the Java object's isTerminateEvent; a null p0 reaches Java as a null
                // reference.
                return _members.InstanceMethods.InvokeAbstractBooleanMethod ("isTerminateEvent.(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)Z", this, __args);
            } finally {
                GC.KeepAlive (p0);
            }
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveThread']/method[@name='pollData' and count(parameter)=0]"
        [global::Android.Runtime.Register ("pollData", "()Z", "GetPollDataHandler")]
        protected override unsafe bool PollData ()
        {
            // The method takes no arguments, so no argument buffer is allocated and null is
            // passed.
            return _members.InstanceMethods.InvokeAbstractBooleanMethod ("pollData.()Z", this, null);
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveThread']/method[@name='requestEvent' and count(parameter)=1 and parameter[1][@type='com.calvolor.j2xx.protocol.SpiSlaveEvent']]"
        [global::Android.Runtime.Register ("requestEvent", "(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)V", "GetRequestEvent_Lcom_calvolor_j2xx_protocol_SpiSlaveEvent_Handler")]
        protected override unsafe void RequestEvent (global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent p0)
        {
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue ((p0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object) p0).Handle);
                // The Java method returns nothing, so the call is made only for its effect.
                _members.InstanceMethods.InvokeAbstractVoidMethod ("requestEvent.(Lcom/calvolor/j2xx/protocol/SpiSlaveEvent;)V", this, __args);
            } finally {
                // As in IsTerminateEvent, p0 stays reachable until the Java call has finished.
                GC.KeepAlive (p0);
            }
        }

    }
}
