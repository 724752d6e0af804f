/*
 * Binds a Java subclass of SpiSlaveEvent that adds four protected int constants and nothing else.
 * It has its own _members table, so its constructor creates a Java object of this subclass, while
 * the Arg0–Arg2, EventType and Sync properties are inherited unchanged from the base wrapper.
 */
using System;
using Android.Runtime;

namespace Com.Calvolor.J2xx.Protocol
{
    [global::Android.Runtime.Register("com/calvolor/j2xx/protocol/SpiSlaveRequestEvent", DoNotGenerateAcw = true)]
    public class SpiSlaveRequestEvent : global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent
    {

        /// <summary>
        /// These constants are protected, so only derived classes can use them by name; other
        /// callers must pass the raw int (ReqDestoryThread -1, ReqInitSlave 1, ReqSlaveWrite 2,
        /// ReqSlaveRead 3). Register ties each one to its Java static field, and because they are
        /// const, their values are copied into any code that uses them.
        /// </summary>
        [global::Android.Runtime.Register("REQ_DESTORY_THREAD")]
        protected const int ReqDestoryThread = (int)-1;

        [global::Android.Runtime.Register("REQ_INIT_SLAVE")]
        protected const int ReqInitSlave = (int)1;

        [global::Android.Runtime.Register("REQ_SLAVE_READ")]
        protected const int ReqSlaveRead = (int)3;

        [global::Android.Runtime.Register("REQ_SLAVE_WRITE")]
        protected const int ReqSlaveWrite = (int)2;

        /// <summary>
        /// A separate lookup table for this subclass's Java class; class_ref below uses `new` to
        /// hide the base version and return this class's handle.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/protocol/SpiSlaveRequestEvent", typeof(SpiSlaveRequestEvent));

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
        /// Passes an existing Java reference straight to the base wrapper without creating
        /// anything.
        /// </summary>
        protected SpiSlaveRequestEvent(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference,
            transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveRequestEvent']/constructor[@name='SpiSlaveRequestEvent' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='boolean'] and parameter[3][@type='java.lang.Object'] and parameter[4][@type='java.lang.Object'] and parameter[5][@type='java.lang.Object']]"
        [global::Android.Runtime.Register(".ctor", "(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", "")]
        public unsafe SpiSlaveRequestEvent(int iEventType, bool bSync, global::Java.Lang.Object? pArg0, global::Java.Lang.Object? pArg1, global::Java.Lang.Object? pArg2) : base(
            IntPtr.Zero,
            JniHandleOwnership.DoNotTransfer)
        {
            // The constructor chains to the base (IntPtr, JniHandleOwnership) constructor with
            // IntPtr.Zero instead of the base five-argument one, so no SpiSlaveEvent Java object
            // is created; the code below builds one instance of this class with the same five
            // arguments.
            if (((global::Java.Interop.IJavaPeerable)this).PeerReference.Handle != IntPtr.Zero)
                return;

            try
            {
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue[5];
                __args[0] = new global::Java.Interop.JniArgumentValue(iEventType);
                __args[1] = new global::Java.Interop.JniArgumentValue(bSync);
                __args[2] = new global::Java.Interop.JniArgumentValue((pArg0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg0).Handle);
                __args[3] = new global::Java.Interop.JniArgumentValue((pArg1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg1).Handle);
                __args[4] = new global::Java.Interop.JniArgumentValue((pArg2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg2).Handle);
                // Uses this class's _members, so the constructor ID is looked up on the subclass's
                // Java class, not the base's; the handle is set before FinishCreateInstance for
                // the same reason as in the base constructor.
                var __r = _members.InstanceMethods.StartCreateInstance("(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", ((object)this).GetType(), __args);
                SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
                _members.InstanceMethods.FinishCreateInstance("(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", this, __args);
            }
            finally
            {
                // Keeps the three argument wrappers alive until the Java constructor has read
                // their handles.
                global::System.GC.KeepAlive(pArg0);
                global::System.GC.KeepAlive(pArg1);
                global::System.GC.KeepAlive(pArg2);
            }
        }

    }
}
