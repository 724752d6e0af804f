/*
 * Wraps a Java I2C slave class so managed code can call it and so Java can call back into managed
 * subclasses that override its methods. Each Java method has three parts. A public virtual method
 * marshals its arguments and invokes the Java method through the shared `_members` table, using
 * the JNI name and signature. A static `n_` callback lets Java reach a managed override. A getter
 * named in the `Register` attribute lazily builds and caches the delegate for that callback. Array
 * arguments are copied into fresh Java arrays before a call and copied back afterwards, and every
 * method returns the Java `int` result unchanged.
 */
using Android.Runtime;
using Java.Interop;
using System;
using Java.Lang;

namespace Com.Calvolor.J2xx.Ft4222
{
    /// <summary>
    /// `DoNotGenerateAcw` stops the build from generating a Java callable wrapper, because the
    /// named Java class already exists and this type only binds to it.
    /// </summary>
    [global::Android.Runtime.Register("com/calvolor/j2xx/ft4222/FT_4222_I2c_Slave", DoNotGenerateAcw = true)]
    public class FT_4222_I2c_Slave : global::Java.Lang.Object, global::Com.Calvolor.J2xx.Interfaces.II2cSlave
        ,global::Android.Runtime.IJavaObject
        ,System.IDisposable
        ,global::Java.Interop.IJavaPeerable
    {
        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public override global::Java.Interop.JniPeerMembers JniPeerMembers
        {
            get { return _members; }
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.IntPtr ThresholdClass {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Wraps an existing Java object handle. `transfer` says whether this wrapper takes over
        /// the JNI reference. There is no public constructor here, so instances come from the
        /// runtime wrapping handles that Java hands out.
        /// </summary>
        protected FT_4222_I2c_Slave(IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
        {
        }

        /// <summary>
        /// Stays null until Java registration first asks for the handler. After that, the same
        /// delegate is reused for every registration.
        /// </summary>
        static Delegate cb_getAddress_arrayI;
        static Delegate GetGetAddress_arrayIHandler ()
        {
            if (cb_getAddress_arrayI == null) {
                cb_getAddress_arrayI = JNINativeWrapper.CreateDelegate((_JniMarshal_PPL_I) n_GetAddress_arrayI);
            }
            return cb_getAddress_arrayI;
        }
        /// <summary>
        /// Java reaches this when a managed subclass overrides `GetAddress`. It maps the Java
        /// handle to the managed instance, converts the Java `int[]` into a managed copy, calls the
        /// override, and copies the array back.
        /// </summary>
        static int n_GetAddress_arrayI(IntPtr jnienv, IntPtr native__this, IntPtr native_addr)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            int[] addr = (int[]) JNIEnv.GetArray(native_addr, JniHandleOwnership.DoNotTransfer, typeof(int));
            int __ret = __this.GetAddress (addr);
            // `GetArray` produced a separate managed copy, so without this copy an override's
            // write to `addr[0]` would never reach the Java caller.
            if (addr != null)
                JNIEnv.CopyArray(addr, native_addr);
            return __ret;
        }
        [global::Android.Runtime.Register ("getAddress", "([I)I", "GetGetAddress_arrayIHandler")]
        public unsafe virtual  int GetAddress (int[] addr)
        {
            // The managed contents are copied into a new Java array that the Java method can fill.
            // For example, pass `new int[1]` and, after the call, `addr[0]` holds whatever the
            // Java side stored there.
            IntPtr native_addr = JNIEnv.NewArray(addr);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [1];
                __args [0] = new JniArgumentValue (native_addr);
                var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("getAddress.([I)I", this, __args);
                return __rm;
            } finally {
                // Runs in `finally`, so the copy-back and the local reference release happen even
                // if the Java call throws. Both steps are skipped when `addr` is null.
                if (addr != null) {
                    JNIEnv.CopyArray(native_addr, addr);
                    JNIEnv.DeleteLocalRef (native_addr);
                }
                // Keeps the managed array reachable until the Java call and the copy-back have
                // finished.
                GC.KeepAlive (addr);
            }
        }

        static Delegate cb_init;
        static Delegate GetInitHandler ()
        {
            if (cb_init == null) {
                cb_init = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_I) n_Init);
            }
            return cb_init;
        }
        /// <summary>
        /// There are no arguments to marshal, so this only resolves the instance and forwards the
        /// override's result to Java.
        /// </summary>
        static int n_Init(IntPtr jnienv, IntPtr native__this)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            
            return __this.Init ();
        }
        [global::Android.Runtime.Register ("init", "()I", "GetInitHandler")]
        public unsafe virtual  int Init ()
        {
            // Passes null for the arguments because the signature `()I` takes no parameters.
            var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("init.()I", this, null);
            return __rm;
        }

        static Delegate cb_read_arrayBIarrayI;
        static Delegate GetRead_arrayBIarrayIHandler ()
        {
            if (cb_read_arrayBIarrayI == null) {
                cb_read_arrayBIarrayI = JNINativeWrapper.CreateDelegate((_JniMarshal_PPLIL_I) n_Read_arrayBIarrayI);
            }
            return cb_read_arrayBIarrayI;
        }
        /// <summary>
        /// Same pattern as `n_GetAddress`, but with two arrays. `buffer` and `sizeTransferred` are
        /// each copied in and back, while `sizeToTransfer` arrives by value and needs no copy.
        /// </summary>
        static int n_Read_arrayBIarrayI(IntPtr jnienv, IntPtr native__this, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            byte[] buffer = (byte[]) JNIEnv.GetArray(native_buffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
            int[] sizeTransferred = (int[]) JNIEnv.GetArray(native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof(int));
            int __ret = __this.Read (buffer, sizeToTransfer, sizeTransferred);
            if (buffer != null)
                JNIEnv.CopyArray(buffer, native_buffer);
            if (sizeTransferred != null)
                JNIEnv.CopyArray(sizeTransferred, native_sizeTransferred);
            return __ret;
        }
        [global::Android.Runtime.Register ("read", "([BI[I)I", "GetRead_arrayBIarrayIHandler")]
        public unsafe virtual  int Read (byte[] buffer, int sizeToTransfer, int[] sizeTransferred)
        {
            IntPtr native_buffer = JNIEnv.NewArray(buffer);
            IntPtr native_sizeTransferred = JNIEnv.NewArray(sizeTransferred);
            try {
                // Slot order must match the JNI signature. Swapping slots would pass an array
                // where an `int` is expected.
                JniArgumentValue* __args = stackalloc JniArgumentValue [3];
                __args [0] = new JniArgumentValue (native_buffer);
                __args [1] = new JniArgumentValue (sizeToTransfer);
                __args [2] = new JniArgumentValue (native_sizeTransferred);
                var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("read.([BI[I)I", this, __args);
                return __rm;
            } finally {
                // Copies the bytes the Java side wrote into the caller's `buffer` before the
                // temporary Java array is released.
                if (buffer != null) {
                    JNIEnv.CopyArray(native_buffer, buffer);
                    JNIEnv.DeleteLocalRef (native_buffer);
                }
                // Each array is handled on its own, so a null `sizeTransferred` does not stop
                // `buffer` from being copied back.
                if (sizeTransferred != null) {
                    JNIEnv.CopyArray(native_sizeTransferred, sizeTransferred);
                    JNIEnv.DeleteLocalRef (native_sizeTransferred);
                }
                GC.KeepAlive (buffer);
                GC.KeepAlive (sizeTransferred);
            }
        }

        static Delegate cb_reset;
        static Delegate GetResetHandler ()
        {
            if (cb_reset == null) {
                cb_reset = JNINativeWrapper.CreateDelegate((_JniMarshal_PP_I) n_Reset);
            }
            return cb_reset;
        }
        /// <summary>
        /// Parameterless callback, with the same shape as `n_Init`.
        /// </summary>
        static int n_Reset(IntPtr jnienv, IntPtr native__this)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            
            return __this.Reset ();
        }
        [global::Android.Runtime.Register ("reset", "()I", "GetResetHandler")]
        public unsafe virtual  int Reset ()
        {
            // No arguments; the Java `int` result is returned as is.
            var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("reset.()I", this, null);
            return __rm;
        }

        static Delegate cb_setAddress_I;
        static Delegate GetSetAddress_IHandler ()
        {
            if (cb_setAddress_I == null) {
                cb_setAddress_I = JNINativeWrapper.CreateDelegate((_JniMarshal_PPI_I) n_SetAddress_I);
            }
            return cb_setAddress_I;
        }
        /// <summary>
        /// `addr` is a plain `int` here, so unlike `GetAddress` nothing is copied back to Java.
        /// </summary>
        static int n_SetAddress_I(IntPtr jnienv, IntPtr native__this, int addr)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            
            return __this.SetAddress (addr);
        }
        [global::Android.Runtime.Register ("setAddress", "(I)I", "GetSetAddress_IHandler")]
        public unsafe virtual  int SetAddress (int addr)
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            __args [0] = new JniArgumentValue (addr);
            var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("setAddress.(I)I", this, __args);
            return __rm;
        }

        static Delegate cb_setClockStretch_Z;
        static Delegate GetSetClockStretch_ZHandler ()
        {
            if (cb_setClockStretch_Z == null) {
                cb_setClockStretch_Z = JNINativeWrapper.CreateDelegate((_JniMarshal_PPZ_I) n_SetClockStretch_Z);
            }
            return cb_setClockStretch_Z;
        }
        /// <summary>
        /// The JNI boolean (`Z` in the signature) arrives already converted to a managed `bool`.
        /// </summary>
        static int n_SetClockStretch_Z(IntPtr jnienv, IntPtr native__this, bool bValue)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            
            return __this.SetClockStretch (bValue);
        }
        [global::Android.Runtime.Register ("setClockStretch", "(Z)I", "GetSetClockStretch_ZHandler")]
        public unsafe virtual  int SetClockStretch (bool bValue)
        {
            JniArgumentValue* __args = stackalloc JniArgumentValue [1];
            // `JniArgumentValue` stores the `bool` as a JNI boolean, which matches `(Z)I`.
            __args [0] = new JniArgumentValue (bValue);
            var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("setClockStretch.(Z)I", this, __args);
            return __rm;
        }

        static Delegate cb_write_arrayBIarrayI;
        static Delegate GetWrite_arrayBIarrayIHandler ()
        {
            if (cb_write_arrayBIarrayI == null) {
                cb_write_arrayBIarrayI = JNINativeWrapper.CreateDelegate((_JniMarshal_PPLIL_I) n_Write_arrayBIarrayI);
            }
            return cb_write_arrayBIarrayI;
        }
        /// <summary>
        /// Mirrors `n_Read_arrayBIarrayI`. Both arrays are copied back after the override returns,
        /// even though this is the write path.
        /// </summary>
        static int n_Write_arrayBIarrayI(IntPtr jnienv, IntPtr native__this, IntPtr native_buffer, int sizeToTransfer, IntPtr native_sizeTransferred)
        {
            FT_4222_I2c_Slave __this = global::Java.Lang.Object.GetObject<FT_4222_I2c_Slave> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            byte[] buffer = (byte[]) JNIEnv.GetArray(native_buffer, JniHandleOwnership.DoNotTransfer, typeof(byte));
            int[] sizeTransferred = (int[]) JNIEnv.GetArray(native_sizeTransferred, JniHandleOwnership.DoNotTransfer, typeof(int));
            int __ret = __this.Write (buffer, sizeToTransfer, sizeTransferred);
            if (buffer != null)
                JNIEnv.CopyArray(buffer, native_buffer);
            if (sizeTransferred != null)
                JNIEnv.CopyArray(sizeTransferred, native_sizeTransferred);
            return __ret;
        }
        [global::Android.Runtime.Register ("write", "([BI[I)I", "GetWrite_arrayBIarrayIHandler")]
        public unsafe virtual  int Write (byte[] buffer, int sizeToTransfer, int[] sizeTransferred)
        {
            IntPtr native_buffer = JNIEnv.NewArray(buffer);
            IntPtr native_sizeTransferred = JNIEnv.NewArray(sizeTransferred);
            try {
                JniArgumentValue* __args = stackalloc JniArgumentValue [3];
                __args [0] = new JniArgumentValue (native_buffer);
                __args [1] = new JniArgumentValue (sizeToTransfer);
                __args [2] = new JniArgumentValue (native_sizeTransferred);
                var __rm = _members.InstanceMethods.InvokeVirtualInt32Method ("write.([BI[I)I", this, __args);
                return __rm;
            } finally {
                if (buffer != null) {
                    JNIEnv.CopyArray(native_buffer, buffer);
                    JNIEnv.DeleteLocalRef (native_buffer);
                }
                // `sizeTransferred` carries the Java side's value back to the caller only when a
                // non-null array was supplied.
                if (sizeTransferred != null) {
                    JNIEnv.CopyArray(native_sizeTransferred, sizeTransferred);
                    JNIEnv.DeleteLocalRef (native_sizeTransferred);
                }
                GC.KeepAlive (buffer);
                GC.KeepAlive (sizeTransferred);
            }
        }

        /// <summary>
        /// Binds this type to the Java class by its JNI name. Every `Invoke...` call above looks up
        /// its method here by `name.signature`, so these strings must match the Java class exactly
        /// or the lookups fail.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/ft4222/FT_4222_I2c_Slave", typeof (FT_4222_I2c_Slave));

        /// <summary>
        /// Exposes the raw JNI class handle, the same value `ThresholdClass` returns, for other
        /// binding code that needs the class reference.
        /// </summary>
        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }
    }
}
