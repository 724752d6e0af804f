/*
 * Lets .NET code answer SpiSlaveListener callbacks with an ordinary C# event handler.
 * ISpiSlaveListenerImplementor is a Java-visible listener: on each OnDataReceived it wraps the
 * response event in SpiSlaveEventArgs, invokes its Handler delegate with the stored sender, and
 * returns the Handled flag to Java.
 */
using Android.Runtime;
using System;

namespace Com.Calvolor.J2xx.Protocol
{
    /// <summary>
    /// Handled starts as true, so a handler that leaves it alone reports the data as handled.
    /// </summary>
    public class SpiSlaveEventArgs : EventArgs
    {
        private bool handled;
        private global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent p0;

        public bool Handled
        {
            get { return handled; }
            set { this.handled = value; }
        }

        public SpiSlaveEventArgs (bool handled, global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent p0)
        {
            this.handled = handled;
            this.p0 = p0;
        }

        public global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent P0 {
            get { return p0; }
        }
    }

    [global::Android.Runtime.Register ("mono/com/calvolor/j2xx/protocol/SpiSlaveListenerImplementor")]
    internal sealed class ISpiSlaveListenerImplementor : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Protocol.ISpiSlaveListener {
        /// <summary>
        /// The object passed as sender to every Handler invocation.
        /// </summary>
        object sender;

        public ISpiSlaveListenerImplementor (object sender) : base (
            global::Android.Runtime.JNIEnv.StartCreateInstance ("mono/com/calvolor/j2xx/protocol/SpiSlaveListenerImplementor", "()V"),
            JniHandleOwnership.TransferLocalRef)
        {
            global::Android.Runtime.JNIEnv.FinishCreateInstance (((global::Java.Lang.Object) this).Handle, "()V");
            this.sender = sender;
        }

        public bool OnDataReceived (global::Com.Calvolor.J2xx.Protocol.SpiSlaveResponseEvent? p0)
        {
            var __h = Handler;
            // With no handler attached, the listener reports false to Java.
            if (__h == null)
                return default (bool);

            var __e = new global::Com.Calvolor.J2xx.Protocol.SpiSlaveEventArgs (true, p0);
            __h (sender, __e);
            // Returns whatever Handled holds after the handler ran; a handler may have changed it.
            return __e.Handled;
        }

        public EventHandler<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEventArgs>? Handler;

        /// <summary>
        /// True when no delegate is attached to Handler.
        /// </summary>
        internal static bool __IsEmpty (ISpiSlaveListenerImplementor value)
        {
            return value.Handler == null;
        }
    }
}
