/*
 * Wraps a Java event object that carries an int event type, a boolean sync flag and three untyped
 * object arguments, so managed code can build one and read or change its fields through JNI. Each
 * property getter and setter calls the matching Java method through the shared _members lookup
 * table. The static n_* methods and their cached delegates run the other way: Java calls them when
 * a managed subclass overrides a property. The constructor first creates the Java instance and
 * only then binds it to this wrapper. The two subclasses that follow reuse this layout with their
 * own Java classes.
 */
using System;
using Android.Runtime;

namespace Com.Calvolor.J2xx.Protocol
{
    [global::Android.Runtime.Register("com/calvolor/j2xx/protocol/SpiSlaveEvent", DoNotGenerateAcw = true)]
    public class SpiSlaveEvent : global::Java.Lang.Object
    {
        /// <summary>
        /// Looks up and caches the Java class and the method and constructor IDs keyed by their JNI
        /// signature strings. The constructor and every property below go through it, and each
        /// subclass keeps its own separate instance.
        /// </summary>
        static readonly global::Java.Interop.JniPeerMembers _members = new XAPeerMembers("com/calvolor/j2xx/protocol/SpiSlaveEvent", typeof(SpiSlaveEvent));

        /// <summary>
        /// Raw JNI handle of the Java class, resolved through _members; subclasses hide it with
        /// `new` to return their own class.
        /// </summary>
        internal static IntPtr class_ref
        {
            get => _members.JniPeerType.PeerReference.Handle;
        }

        /// <summary>
        /// The runtime uses this to find member lookups for this type; each subclass overrides it
        /// to return its own table.
        /// </summary>
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            get => _members;
        }

        /// <summary>
        /// Together with ThresholdType, reports this binding's Java class and managed type to the
        /// runtime, so calls on a managed subclass can be told apart from calls on this class
        /// itself.
        /// </summary>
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
        /// Used by the runtime to wrap a Java object that already exists; transfer says whether
        /// this wrapper takes ownership of javaReference. Subclass constructors also chain here
        /// with IntPtr.Zero so no Java object is created at this level.
        /// </summary>
        protected SpiSlaveEvent(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference,
            transfer)
        {
        }

        // Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/constructor[@name='SpiSlaveEvent' and count(parameter)=5 and parameter[1][@type='int'] and parameter[2][@type='boolean'] and parameter[3][@type='java.lang.Object'] and parameter[4][@type='java.lang.Object'] and parameter[5][@type='java.lang.Object']]"
        [global::Android.Runtime.Register(".ctor", "(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", "")]
        public unsafe SpiSlaveEvent(int iEventType, bool bSync, global::Java.Lang.Object? pArg0, global::Java.Lang.Object? pArg1, global::Java.Lang.Object? pArg2) : base(
            IntPtr.Zero,
            JniHandleOwnership.DoNotTransfer)
        {
            // A non-zero handle here means this managed object is already bound to a Java instance
            // that is being constructed from the Java side; returning avoids creating a second
            // Java object.
            if (((global::Java.Interop.IJavaPeerable)this).PeerReference.Handle != IntPtr.Zero)
                return;

            try
            {
                // Five slots in the order of the (IZ…) signature: int, boolean, then three
                // objects. A null managed argument is passed as IntPtr.Zero, which Java receives
                // as null.
                global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue[5];
                __args[0] = new global::Java.Interop.JniArgumentValue(iEventType);
                __args[1] = new global::Java.Interop.JniArgumentValue(bSync);
                __args[2] = new global::Java.Interop.JniArgumentValue((pArg0 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg0).Handle);
                __args[3] = new global::Java.Interop.JniArgumentValue((pArg1 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg1).Handle);
                __args[4] = new global::Java.Interop.JniArgumentValue((pArg2 == null) ? IntPtr.Zero : ((global::Java.Lang.Object)pArg2).Handle);
                // Passing the runtime type lets a managed subclass get its own Java class.
                // SetHandle takes over the local reference (TransferLocalRef) before
                // FinishCreateInstance runs the Java constructor with the same arguments, so the
                // peer is already bound while that constructor runs.
                var __r = _members.InstanceMethods.StartCreateInstance("(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", ((object)this).GetType(), __args);
                SetHandle(__r.Handle, JniHandleOwnership.TransferLocalRef);
                _members.InstanceMethods.FinishCreateInstance("(IZLjava/lang/Object;Ljava/lang/Object;Ljava/lang/Object;)V", this, __args);
            }
            finally
            {
                // Keeps the argument wrappers reachable until the JNI calls return; without this
                // the GC could finalize one and release the handle that was copied into __args.
                global::System.GC.KeepAlive(pArg0);
                global::System.GC.KeepAlive(pArg1);
                global::System.GC.KeepAlive(pArg2);
            }
        }

        /// <summary>
        /// Cached delegate for the Java-to-managed getArg0 callback; null until it is first
        /// requested.
        /// </summary>
        static global::System.Delegate? cb_getArg0;
        /// <summary>
        /// Named in the Register attribute on the Arg0 getter. The runtime calls it when
        /// registering native methods for a managed subclass. It wraps n_GetArg0 on the first call
        /// and returns the same delegate afterwards.
        /// </summary>
        static global::System.Delegate GetGetArg0Handler()
        {
            if (cb_getArg0 == null)
                cb_getArg0 = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_L)n_GetArg0);
            return cb_getArg0;
        }

        /// <summary>
        /// Runs when Java calls getArg0 on an object whose managed type overrides Arg0. It finds
        /// the managed peer without taking the caller's reference (DoNotTransfer), reads Arg0
        /// through the virtual property, and returns a new local reference; a null result becomes
        /// IntPtr.Zero.
        /// </summary>
        static IntPtr n_GetArg0(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return JNIEnv.ToLocalJniHandle(__this.Arg0);
        }

        static global::System.Delegate? cb_setArg0_Ljava_lang_Object_;
        static global::System.Delegate GetSetArg0_Ljava_lang_Object_Handler()
        {
            if (cb_setArg0_Ljava_lang_Object_ == null)
                cb_setArg0_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate((_JniMarshal_PPL_V)n_SetArg0_Ljava_lang_Object_);
            return cb_setArg0_Ljava_lang_Object_;
        }

        /// <summary>
        /// Wraps native_arg without owning it, so a Java null arrives as a managed null, and
        /// assigns it through the virtual property so that any override runs.
        /// </summary>
        static void n_SetArg0_Ljava_lang_Object_(IntPtr jnienv, IntPtr native__this, IntPtr native_arg)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var arg = global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(native_arg, JniHandleOwnership.DoNotTransfer);
            __this.Arg0 = arg;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/method[@name='getArg0' and count(parameter)=0]"
        public virtual unsafe global::Java.Lang.Object? Arg0
        {
            [global::Android.Runtime.Register("getArg0", "()Ljava/lang/Object;", "GetGetArg0Handler")]
            get
            {
                // The id joins the Java method name and its JNI signature; _members resolves the
                // method ID on first use and caches it.
                const string __id = "getArg0.()Ljava/lang/Object;";
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
                // The call returns a local reference. TransferLocalRef lets GetObject take it over
                // and release it, yielding the already registered managed peer if there is one,
                // otherwise a new wrapper, and null for Java null.
                return global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }

            [global::Android.Runtime.Register("setArg0", "(Ljava/lang/Object;)V", "GetSetArg0_Ljava_lang_Object_Handler")]
            set
            {
                try
                {
                    const string __id = "setArg0.(Ljava/lang/Object;)V";
                    var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                    // Null is passed to setArg0 as IntPtr.Zero; the finally block keeps value
                    // alive until the call returns, for the same reason as in the constructor.
                    __args[0] = new global::Java.Interop.JniArgumentValue((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object)value).Handle);
                    _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
                }
                finally
                {
                    global::System.GC.KeepAlive(value);
                }
            }
        }

        /// <summary>
        /// Arg1 repeats the Arg0 callback pattern against getArg1/setArg1; its getter and setter
        /// marshal references the same way.
        /// </summary>
        static global::System.Delegate? cb_getArg1;
        static global::System.Delegate GetGetArg1Handler()
        {
            if (cb_getArg1 == null)
                cb_getArg1 = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_L)n_GetArg1);
            return cb_getArg1;
        }

        static IntPtr n_GetArg1(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return JNIEnv.ToLocalJniHandle(__this.Arg1);
        }

        static global::System.Delegate? cb_setArg1_Ljava_lang_Object_;
        static global::System.Delegate GetSetArg1_Ljava_lang_Object_Handler()
        {
            if (cb_setArg1_Ljava_lang_Object_ == null)
                cb_setArg1_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate((_JniMarshal_PPL_V)n_SetArg1_Ljava_lang_Object_);
            return cb_setArg1_Ljava_lang_Object_;
        }

        static void n_SetArg1_Ljava_lang_Object_(IntPtr jnienv, IntPtr native__this, IntPtr native_arg)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var arg = global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(native_arg, JniHandleOwnership.DoNotTransfer);
            __this.Arg1 = arg;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/method[@name='getArg1' and count(parameter)=0]"
        public virtual unsafe global::Java.Lang.Object? Arg1
        {
            [global::Android.Runtime.Register("getArg1", "()Ljava/lang/Object;", "GetGetArg1Handler")]
            get
            {
                const string __id = "getArg1.()Ljava/lang/Object;";
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
                return global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }

            [global::Android.Runtime.Register("setArg1", "(Ljava/lang/Object;)V", "GetSetArg1_Ljava_lang_Object_Handler")]
            set
            {
                try
                {
                    const string __id = "setArg1.(Ljava/lang/Object;)V";
                    var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                    __args[0] = new global::Java.Interop.JniArgumentValue((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object)value).Handle);
                    _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
                }
                finally
                {
                    global::System.GC.KeepAlive(value);
                }
            }
        }

        /// <summary>
        /// Arg2 follows the same pattern against getArg2/setArg2.
        /// </summary>
        static global::System.Delegate? cb_getArg2;
        static global::System.Delegate GetGetArg2Handler()
        {
            if (cb_getArg2 == null)
                cb_getArg2 = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_L)n_GetArg2);
            return cb_getArg2;
        }

        static IntPtr n_GetArg2(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return JNIEnv.ToLocalJniHandle(__this.Arg2);
        }

        static global::System.Delegate? cb_setArg2_Ljava_lang_Object_;
        static global::System.Delegate GetSetArg2_Ljava_lang_Object_Handler()
        {
            if (cb_setArg2_Ljava_lang_Object_ == null)
                cb_setArg2_Ljava_lang_Object_ = JNINativeWrapper.CreateDelegate((_JniMarshal_PPL_V)n_SetArg2_Ljava_lang_Object_);
            return cb_setArg2_Ljava_lang_Object_;
        }

        static void n_SetArg2_Ljava_lang_Object_(IntPtr jnienv, IntPtr native__this, IntPtr native_arg)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            var arg = global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(native_arg, JniHandleOwnership.DoNotTransfer);
            __this.Arg2 = arg;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/method[@name='getArg2' and count(parameter)=0]"
        public virtual unsafe global::Java.Lang.Object? Arg2
        {
            [global::Android.Runtime.Register("getArg2", "()Ljava/lang/Object;", "GetGetArg2Handler")]
            get
            {
                const string __id = "getArg2.()Ljava/lang/Object;";
                var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod(__id, this, null);
                return global::Java.Lang.Object.GetObject<global::Java.Lang.Object>(__rm.Handle, JniHandleOwnership.TransferLocalRef);
            }

            [global::Android.Runtime.Register("setArg2", "(Ljava/lang/Object;)V", "GetSetArg2_Ljava_lang_Object_Handler")]
            set
            {
                try
                {
                    const string __id = "setArg2.(Ljava/lang/Object;)V";
                    var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                    __args[0] = new global::Java.Interop.JniArgumentValue((value == null) ? IntPtr.Zero : ((global::Java.Lang.Object)value).Handle);
                    _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
                }
                finally
                {
                    global::System.GC.KeepAlive(value);
                }
            }
        }

        /// <summary>
        /// The int callback uses the _JniMarshal_PP_I shape and returns the value directly, so no
        /// reference conversion is needed.
        /// </summary>
        static global::System.Delegate? cb_getEventType;
        static global::System.Delegate GetGetEventTypeHandler()
        {
            if (cb_getEventType == null)
                cb_getEventType = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_I)n_GetEventType);
            return cb_getEventType;
        }

        static int n_GetEventType(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.EventType;
        }

        static global::System.Delegate? cb_setEventType_I;
        static global::System.Delegate GetSetEventType_IHandler()
        {
            if (cb_setEventType_I == null)
                cb_setEventType_I = JNINativeWrapper.CreateDelegate((_JniMarshal_PPI_V)n_SetEventType_I);
            return cb_setEventType_I;
        }

        /// <summary>
        /// The int arrives by value, so only the peer has to be resolved before assigning through
        /// the virtual property.
        /// </summary>
        static void n_SetEventType_I(IntPtr jnienv, IntPtr native__this, int type)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.EventType = type;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/method[@name='getEventType' and count(parameter)=0]"
        public virtual unsafe int EventType
        {
            [global::Android.Runtime.Register("getEventType", "()I", "GetGetEventTypeHandler")]
            get
            {
                const string __id = "getEventType.()I";
                return _members.InstanceMethods.InvokeVirtualInt32Method(__id, this, null);
            }

            [global::Android.Runtime.Register("setEventType", "(I)V", "GetSetEventType_IHandler")]
            set
            {
                // An int argument holds no managed wrapper, so unlike the object setters this
                // needs no try/finally or KeepAlive.
                const string __id = "setEventType.(I)V";
                var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                __args[0] = new global::Java.Interop.JniArgumentValue(value);
                _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
            }
        }

        /// <summary>
        /// Sync maps to a JNI boolean (Z); its callbacks use the _PP_Z and _PPZ_V marshal shapes.
        /// </summary>
        static global::System.Delegate? cb_getSync;
        static global::System.Delegate GetGetSyncHandler()
        {
            if (cb_getSync == null)
                cb_getSync = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_Z)n_GetSync);
            return cb_getSync;
        }

        static bool n_GetSync(IntPtr jnienv, IntPtr native__this)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.Sync;
        }

        static global::System.Delegate? cb_setSync_Z;
        static global::System.Delegate GetSetSync_ZHandler()
        {
            if (cb_setSync_Z == null)
                cb_setSync_Z = JNINativeWrapper.CreateDelegate((_JniMarshal_PPZ_V)n_SetSync_Z);
            return cb_setSync_Z;
        }

        static void n_SetSync_Z(IntPtr jnienv, IntPtr native__this, bool bSync)
        {
            var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.Protocol.SpiSlaveEvent>(jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            __this.Sync = bSync;
        }

        // Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx.protocol']/class[@name='SpiSlaveEvent']/method[@name='getSync' and count(parameter)=0]"
        public virtual unsafe bool Sync
        {
            [global::Android.Runtime.Register("getSync", "()Z", "GetGetSyncHandler")]
            get
            {
                const string __id = "getSync.()Z";
                return _members.InstanceMethods.InvokeVirtualBooleanMethod(__id, this, null);
            }

            [global::Android.Runtime.Register("setSync", "(Z)V", "GetSetSync_ZHandler")]
            set
            {
                // Passes the bool as a JNI boolean by value; as with EventType, no KeepAlive is
                // needed.
                const string __id = "setSync.(Z)V";
                var __args = stackalloc global::Java.Interop.JniArgumentValue[1];
                __args[0] = new global::Java.Interop.JniArgumentValue(value);
                _members.InstanceMethods.InvokeVirtualVoidMethod(__id, this, __args);
            }
        }
    }
}
