/*
 * Exposes a Java class to managed code, forwarding each property and method over JNI to a Java
 * object built from an Android Context, UsbManager, UsbDevice and UsbInterface. Calls flow in two
 * directions. A managed member looks up the Java method by its name-and-signature string and
 * invokes it through the shared _members table. A static n_ method is the way back in when Java
 * calls a method that a managed subclass overrides, reached through a Get...Handler connector that
 * caches its delegate in a cb_ field. Byte arrays cross as copies and are copied back, object
 * arguments cross as JNI handles, and primitives travel in a stack-allocated argument block.
 */
using System;
using Android.Runtime;
using Java.Interop;

[assembly: global::System.Reflection.AssemblyVersionAttribute("1.0.0.0")]

namespace Com.Calvolor.J2xx {
  
  
  // Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_Device']"
  [global::Android.Runtime.Register("com/calvolor/j2xx/FT_Device", DoNotGenerateAcw=true)]
  public class FT_Device : global::Java.Lang.Object {
    
    
    /// <summary>
    /// Holds the delegate for n_GetBitMode once it has been built. It stays null until the runtime
    /// first asks the connector for it, and the same delegate is then handed out on every later
    /// request.
    /// </summary>
    static global::System.Delegate? cb_getBitMode;
    #pragma warning disable 0169
    /// <summary>
    /// Connector named as the third argument of the Register attribute on BitMode. The runtime
    /// looks it up by that name when it registers native methods for the Java side of a managed
    /// subclass that overrides BitMode.
    /// </summary>
    static Delegate GetGetBitModeHandler ()
    {
      // The delegate is built lazily with no lock, so two threads arriving together can each build
      // one; the later store wins, and both wrap n_GetBitMode. CreateDelegate wraps the target so
      // a managed exception is caught and passed to Java rather than unwinding through the native
      // frame.
      if (cb_getBitMode == null)
        cb_getBitMode = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_B) n_GetBitMode);
      return cb_getBitMode;
    }
    
    /// <summary>
    /// Java lands here when a subclass's override of getBitMode is invoked. jnienv and native__this
    /// are the JNI environment and the caller's local reference to the Java object, and the
    /// returned sbyte becomes the Java byte result.
    /// </summary>
    static sbyte n_GetBitMode (nint jnienv, nint native__this)
    {
      // DoNotTransfer finds or creates the managed peer without taking ownership of the reference,
      // because that local reference belongs to the Java caller's JNI frame and is released when
      // the frame returns.
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      // Reads through the virtual getter, so the subclass override supplies the value that goes
      // back to Java.
      return __this.BitMode;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Java byte is signed, so the value arrives as sbyte: a bit pattern of 0x80 reads as -128 and
    /// 0xFF reads as -1, and casting to byte recovers 128 and 255.
    /// </summary>
    public virtual unsafe sbyte BitMode {
      [global::Android.Runtime.Register ("getBitMode", "()B", "GetGetBitModeHandler")]
      get {
        const string __id = "getBitMode.()B";
        // InvokeVirtualSByteMethod resolves __id to a method ID once and caches it in _members.
        // When this object's runtime type is a managed subclass, it makes a non-virtual call to
        // the Java implementation. That lets an override call base.BitMode without bouncing back
        // through n_GetBitMode forever; otherwise it dispatches virtually.
        return _members.InstanceMethods.InvokeVirtualSByteMethod (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getDeviceInfo connector; it is filled on first request and reused
    /// afterwards.
    /// </summary>
    static global::System.Delegate? cb_getDeviceInfo;
    #pragma warning disable 0169
    /// <summary>
    /// Connector for an override of DeviceInfo; unlike the primitive getters, its delegate returns
    /// a JNI reference rather than a value.
    /// </summary>
    static Delegate GetGetDeviceInfoHandler ()
    {
      if (cb_getDeviceInfo == null)
        cb_getDeviceInfo = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDeviceInfo);
      return cb_getDeviceInfo;
    }
    
    /// <summary>
    /// Hands the override's result to Java: ToLocalJniHandle creates a new local reference in the
    /// current frame, which Java receives as the return value, and a null result goes back as a
    /// null reference.
    /// </summary>
    static IntPtr n_GetDeviceInfo (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return JNIEnv.ToLocalJniHandle (__this.DeviceInfo);
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Each read is a separate JNI call; nothing is cached on the managed side, so two reads can
    /// return different wrappers if Java returns different objects.
    /// </summary>
    public virtual unsafe global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode? DeviceInfo {
      [global::Android.Runtime.Register ("getDeviceInfo", "()Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;", "GetGetDeviceInfoHandler")]
      get {
        const string __id = "getDeviceInfo.()Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;";
        // TransferLocalRef gives GetObject the local reference returned by the call. GetObject
        // reuses an existing managed peer for that Java object or wraps it in a new one, and it
        // takes care of releasing the local reference, so repeated reads do not pile up
        // references. A null Java result yields null.
        return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getEventStatus connector.
    /// </summary>
    static global::System.Delegate? cb_getEventStatus;
    #pragma warning disable 0169
    static Delegate GetGetEventStatusHandler ()
    {
      if (cb_getEventStatus == null)
        cb_getEventStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_J) n_GetEventStatus);
      return cb_getEventStatus;
    }
    
    /// <summary>
    /// Returns the override's long to Java unchanged; C# long and Java long are both 64-bit, so no
    /// narrowing happens on the way out.
    /// </summary>
    static long n_GetEventStatus (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.EventStatus;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Maps Java getEventStatus with signature ()J; all 64 bits come back, so every bit of the Java
    /// value is preserved.
    /// </summary>
    public virtual unsafe long EventStatus {
      [global::Android.Runtime.Register ("getEventStatus", "()J", "GetGetEventStatusHandler")]
      get {
        const string __id = "getEventStatus.()J";
        return _members.InstanceMethods.InvokeVirtualInt64Method (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the isOpen connector, which builds a no-argument delegate returning a
    /// boolean.
    /// </summary>
    static global::System.Delegate? cb_isOpen;
    #pragma warning disable 0169
    static Delegate GetIsOpenHandler ()
    {
      if (cb_isOpen == null)
        cb_isOpen = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsOpen);
      return cb_isOpen;
    }
    
    /// <summary>
    /// Gives Java the boolean produced by a managed override of IsOpen.
    /// </summary>
    static bool n_IsOpen (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.IsOpen;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Asks Java on every read instead of tracking open state in managed code, so the answer
    /// reflects the Java object at the moment of the call.
    /// </summary>
    public virtual unsafe bool IsOpen {
      [global::Android.Runtime.Register ("isOpen", "()Z", "GetIsOpenHandler")]
      get {
        const string __id = "isOpen.()Z";
        return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getLatencyTimer connector.
    /// </summary>
    static global::System.Delegate? cb_getLatencyTimer;
    #pragma warning disable 0169
    static Delegate GetGetLatencyTimerHandler ()
    {
      if (cb_getLatencyTimer == null)
        cb_getLatencyTimer = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_B) n_GetLatencyTimer);
      return cb_getLatencyTimer;
    }
    
    /// <summary>
    /// The override's sbyte goes back to Java as the same signed byte bit pattern.
    /// </summary>
    static sbyte n_GetLatencyTimer (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.LatencyTimer;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// A timer value of 200 arrives as -56 because Java byte is signed; (byte)LatencyTimer gives
    /// 200 again, and values 0 to 127 read unchanged.
    /// </summary>
    public virtual unsafe sbyte LatencyTimer {
      [global::Android.Runtime.Register ("getLatencyTimer", "()B", "GetGetLatencyTimerHandler")]
      get {
        const string __id = "getLatencyTimer.()B";
        return _members.InstanceMethods.InvokeVirtualSByteMethod (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getLineStatus connector.
    /// </summary>
    static global::System.Delegate? cb_getLineStatus;
    #pragma warning disable 0169
    static Delegate GetGetLineStatusHandler ()
    {
      if (cb_getLineStatus == null)
        cb_getLineStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_S) n_GetLineStatus);
      return cb_getLineStatus;
    }
    
    /// <summary>
    /// Passes the override's short to Java as a Java short without conversion.
    /// </summary>
    static short n_GetLineStatus (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.LineStatus;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Java short is signed, so a value with its top bit set reads negative: 0x8001 reads as
    /// -32767, and (LineStatus &amp; 0xFFFF) gives back 32769.
    /// </summary>
    public virtual unsafe short LineStatus {
      [global::Android.Runtime.Register ("getLineStatus", "()S", "GetGetLineStatusHandler")]
      get {
        const string __id = "getLineStatus.()S";
        return _members.InstanceMethods.InvokeVirtualInt16Method (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getModemStatus connector.
    /// </summary>
    static global::System.Delegate? cb_getModemStatus;
    #pragma warning disable 0169
    static Delegate GetGetModemStatusHandler ()
    {
      if (cb_getModemStatus == null)
        cb_getModemStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_S) n_GetModemStatus);
      return cb_getModemStatus;
    }
    
    /// <summary>
    /// Passes the override's short straight back as a Java short.
    /// </summary>
    static short n_GetModemStatus (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ModemStatus;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Follows the same signed-short rule as LineStatus. A bit test such as (ModemStatus &amp;
    /// 0x10) != 0 works even when the value is negative, because masking ignores the sign.
    /// </summary>
    public virtual unsafe short ModemStatus {
      [global::Android.Runtime.Register ("getModemStatus", "()S", "GetGetModemStatusHandler")]
      get {
        const string __id = "getModemStatus.()S";
        return _members.InstanceMethods.InvokeVirtualInt16Method (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getQueueStatus connector.
    /// </summary>
    static global::System.Delegate? cb_getQueueStatus;
    #pragma warning disable 0169
    static Delegate GetGetQueueStatusHandler ()
    {
      if (cb_getQueueStatus == null)
        cb_getQueueStatus = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetQueueStatus);
      return cb_getQueueStatus;
    }
    
    /// <summary>
    /// The override's int is returned to Java unchanged.
    /// </summary>
    static int n_GetQueueStatus (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.QueueStatus;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Each read is a fresh JNI call with no managed caching, so two reads in a row can differ if
    /// the Java value changes between them.
    /// </summary>
    public virtual unsafe int QueueStatus {
      [global::Android.Runtime.Register ("getQueueStatus", "()I", "GetGetQueueStatusHandler")]
      get {
        const string __id = "getQueueStatus.()I";
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getReadTimeout connector.
    /// </summary>
    static global::System.Delegate? cb_getReadTimeout;
    #pragma warning disable 0169
    static Delegate GetGetReadTimeoutHandler ()
    {
      if (cb_getReadTimeout == null)
        cb_getReadTimeout = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetReadTimeout);
      return cb_getReadTimeout;
    }
    
    /// <summary>
    /// Returns the override's int to Java without conversion.
    /// </summary>
    static int n_GetReadTimeout (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ReadTimeout;
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// The value comes straight from Java's getReadTimeout; this wrapper adds no unit conversion or
    /// default.
    /// </summary>
    public virtual unsafe int ReadTimeout {
      [global::Android.Runtime.Register ("getReadTimeout", "()I", "GetGetReadTimeoutHandler")]
      get {
        const string __id = "getReadTimeout.()I";
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
      }
    }
    
    /// <summary>
    /// Delegate cache for the getUsbDevice connector.
    /// </summary>
    static global::System.Delegate? cb_getUsbDevice;
    #pragma warning disable 0169
    static Delegate GetGetUsbDeviceHandler ()
    {
      if (cb_getUsbDevice == null)
        cb_getUsbDevice = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetUsbDevice);
      return cb_getUsbDevice;
    }
    
    /// <summary>
    /// Turns the override's UsbDevice into a new local reference for the Java caller, or a null
    /// reference when it is null.
    /// </summary>
    static IntPtr n_GetUsbDevice (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return JNIEnv.ToLocalJniHandle (__this.UsbDevice);
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Protected, so only FT_Device and its subclasses can read it. The returned object is wrapped
    /// with TransferLocalRef in the same way as DeviceInfo.
    /// </summary>
    protected virtual unsafe global::Android.Hardware.Usb.UsbDevice? UsbDevice {
      [global::Android.Runtime.Register ("getUsbDevice", "()Landroid/hardware/usb/UsbDevice;", "GetGetUsbDeviceHandler")]
      get {
        const string __id = "getUsbDevice.()Landroid/hardware/usb/UsbDevice;";
        return global::Java.Lang.Object.GetObject<global::Android.Hardware.Usb.UsbDevice> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
      }
    }
    
    /// <summary>
    /// Delegate cache for the VendorCmdGet override path, whose Java signature takes two ints, a
    /// byte array and an int.
    /// </summary>
    static global::System.Delegate? cb_VendorCmdGet_IIarrayBI;
#pragma warning restore 0649
    
    /// <summary>
    /// Connector for the buffered VendorCmdGet; its delegate shape carries the two ints, the array
    /// reference and the trailing int.
    /// </summary>
    static Delegate GetVendorCmdGet_IIarrayBIHandler ()
    {
      if (cb_VendorCmdGet_IIarrayBI == null)
        cb_VendorCmdGet_IIarrayBI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIILI_I) n_VendorCmdGet_IIarrayBI);
      return cb_VendorCmdGet_IIarrayBI;
    }
    
    /// <summary>
    /// Handles a Java call into a managed override of VendorCmdGet. request, wValue and datalen
    /// arrive as plain ints, while the buffer arrives as a JNI array reference.
    /// </summary>
    static int n_VendorCmdGet_IIarrayBI (nint jnienv, nint native__this, int request, int wValue, nint native_buf, int datalen)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      // GetArray copies the Java array into a new managed byte[]; the override works on that copy,
      // not on Java memory.
      byte[]? buf = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_buf, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.VendorCmdGet (request, wValue, buf, datalen);
      // Copies the override's bytes back into the caller's Java array; without this step, anything
      // the override stored in buf would never reach Java. A null Java array yields a null buf and
      // leaves nothing to copy.
      if (buf is not null)
        global::Android.Runtime.JNIEnv.CopyArray (buf, native_buf);
      return __ret;
    }
    
    /// <summary>
    /// Sends buf to Java as a copy and copies the Java array back afterwards, so bytes the Java
    /// side stores in it show up in buf. datalen travels separately and is not compared with
    /// buf.Length here; for example, a 64-byte buf with datalen 8 still sends all 64 bytes and gets
    /// all 64 back.
    /// </summary>
    [global::Android.Runtime.Register ("VendorCmdGet", "(II[BI)I", "GetVendorCmdGet_IIarrayBIHandler")]
    public unsafe virtual int VendorCmdGet (int request, int wValue, byte[]? buf, int datalen)
    {
      const string __id = "VendorCmdGet.(II[BI)I";
      // NewArray allocates a Java array the size of buf and fills it from buf; for a null buf the
      // argument is a null reference.
      IntPtr native_buf = global::Android.Runtime.JNIEnv.NewArray (buf);
      try {
        // Four slots in the order of the signature (II[BI): request, wValue, the array handle,
        // then datalen. Reordering them would hand values to the wrong Java parameters with no
        // type check to catch it.
        JniArgumentValue* __args = stackalloc JniArgumentValue [4];
        __args [0] = new JniArgumentValue (request);
        __args [1] = new JniArgumentValue (wValue);
        __args [2] = new JniArgumentValue (native_buf);
        __args [3] = new JniArgumentValue (datalen);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        // Runs even if the Java call throws, so buf still receives what the Java array holds. The
        // local reference is also deleted rather than left to accumulate in this thread's local
        // reference table.
        if (buf != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_buf, buf);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_buf);
        }
        GC.KeepAlive (buf);
      }
    }
    
    /// <summary>
    /// Delegate cache for the two-int VendorCmdSet overload. It is kept apart from the buffered
    /// overload's cache because each Java signature binds its own native method.
    /// </summary>
    static global::System.Delegate? cb_VendorCmdSet_II;
#pragma warning restore 0649
    
    static Delegate GetVendorCmdSet_IIHandler ()
    {
      if (cb_VendorCmdSet_II == null)
        cb_VendorCmdSet_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_I) n_VendorCmdSet_II);
      return cb_VendorCmdSet_II;
    }
    
    /// <summary>
    /// Two ints in and an int out; no array is involved, so there is nothing to copy back.
    /// </summary>
    static int n_VendorCmdSet_II (nint jnienv, nint native__this, int request, int wValue)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.VendorCmdSet (request, wValue);
    }
    
    [global::Android.Runtime.Register ("VendorCmdSet", "(II)I", "GetVendorCmdSet_IIHandler")]
    public unsafe virtual int VendorCmdSet (int request, int wValue)
    {
      const string __id = "VendorCmdSet.(II)I";
      // Two slots on the stack, request first and wValue second, matching the Java parameter
      // order.
      JniArgumentValue* __args = stackalloc JniArgumentValue [2];
      __args [0] = new JniArgumentValue (request);
      __args [1] = new JniArgumentValue (wValue);
      return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the buffered VendorCmdSet overload.
    /// </summary>
    static global::System.Delegate? cb_VendorCmdSet_IIarrayBI;
#pragma warning restore 0649
    
    static Delegate GetVendorCmdSet_IIarrayBIHandler ()
    {
      if (cb_VendorCmdSet_IIarrayBI == null)
        cb_VendorCmdSet_IIarrayBI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIILI_I) n_VendorCmdSet_IIarrayBI);
      return cb_VendorCmdSet_IIarrayBI;
    }
    
    /// <summary>
    /// Performs the same array round trip as n_VendorCmdGet_IIarrayBI: copy the Java array in, let
    /// the override run, then copy the managed array back out.
    /// </summary>
    static int n_VendorCmdSet_IIarrayBI (nint jnienv, nint native__this, int request, int wValue, nint native_buf, int datalen)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? buf = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_buf, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.VendorCmdSet (request, wValue, buf, datalen);
      if (buf is not null)
        global::Android.Runtime.JNIEnv.CopyArray (buf, native_buf);
      return __ret;
    }
    
    /// <summary>
    /// Marshals exactly like VendorCmdGet, including the copy back after the call. buf therefore
    /// ends up holding the Java array's contents as they stand when the call returns, whether or
    /// not Java changed them.
    /// </summary>
    [global::Android.Runtime.Register ("VendorCmdSet", "(II[BI)I", "GetVendorCmdSet_IIarrayBIHandler")]
    public unsafe virtual int VendorCmdSet (int request, int wValue, byte[]? buf, int datalen)
    {
      const string __id = "VendorCmdSet.(II[BI)I";
      IntPtr native_buf = global::Android.Runtime.JNIEnv.NewArray (buf);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [4];
        __args [0] = new JniArgumentValue (request);
        __args [1] = new JniArgumentValue (wValue);
        __args [2] = new JniArgumentValue (native_buf);
        __args [3] = new JniArgumentValue (datalen);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (buf != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_buf, buf);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_buf);
        }
        GC.KeepAlive (buf);
      }
    }
    
    /// <summary>
    /// Delegate cache for the close connector.
    /// </summary>
    static global::System.Delegate? cb_close;
    #pragma warning disable 0169
    static Delegate GetCloseHandler ()
    {
      if (cb_close == null)
        cb_close = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_Close);
      return cb_close;
    }
    
    /// <summary>
    /// Void round trip: Java calls into the managed override of Close and receives nothing back. An
    /// exception thrown by the override reaches Java through the CreateDelegate wrapper.
    /// </summary>
    static void n_Close (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      __this.Close ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Forwards to Java close with no arguments; an exception thrown on the Java side surfaces as a
    /// managed exception at this call.
    /// </summary>
    [global::Android.Runtime.Register ("close", "()V", "GetCloseHandler")]
    public virtual unsafe void Close ()
    {
      const string __id = "close.()V";
      _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the clrDtr connector.
    /// </summary>
    static global::System.Delegate? cb_clrDtr;
    #pragma warning disable 0169
    static Delegate GetClrDtrHandler ()
    {
      if (cb_clrDtr == null)
        cb_clrDtr = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ClrDtr);
      return cb_clrDtr;
    }
    
    /// <summary>
    /// Returns the override's boolean to Java as the result of clrDtr.
    /// </summary>
    static bool n_ClrDtr (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ClrDtr ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Java's boolean result is passed through as is. The wrapper adds no retry or check, so the
    /// caller has to act on a false result.
    /// </summary>
    [global::Android.Runtime.Register ("clrDtr", "()Z", "GetClrDtrHandler")]
    public virtual unsafe bool ClrDtr ()
    {
      const string __id = "clrDtr.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the clrRts connector.
    /// </summary>
    static global::System.Delegate? cb_clrRts;
    #pragma warning disable 0169
    static Delegate GetClrRtsHandler ()
    {
      if (cb_clrRts == null)
        cb_clrRts = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ClrRts);
      return cb_clrRts;
    }
    
    /// <summary>
    /// Gives Java the boolean from a managed override of ClrRts.
    /// </summary>
    static bool n_ClrRts (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ClrRts ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// No arguments and a boolean result straight from Java clrRts.
    /// </summary>
    [global::Android.Runtime.Register ("clrRts", "()Z", "GetClrRtsHandler")]
    public virtual unsafe bool ClrRts ()
    {
      const string __id = "clrRts.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the eepromErase connector.
    /// </summary>
    static global::System.Delegate? cb_eepromErase;
    #pragma warning disable 0169
    static Delegate GetEepromEraseHandler ()
    {
      if (cb_eepromErase == null)
        cb_eepromErase = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_EepromErase);
      return cb_eepromErase;
    }
    
    /// <summary>
    /// Forwards a Java call to the managed override of EepromErase and returns its boolean.
    /// </summary>
    static bool n_EepromErase (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.EepromErase ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Success or failure is reported only through the boolean Java returns; nothing is thrown for
    /// false.
    /// </summary>
    [global::Android.Runtime.Register ("eepromErase", "()Z", "GetEepromEraseHandler")]
    public virtual unsafe bool EepromErase ()
    {
      const string __id = "eepromErase.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the eepromGetUserAreaSize connector.
    /// </summary>
    static global::System.Delegate? cb_eepromGetUserAreaSize;
    #pragma warning disable 0169
    static Delegate GetEepromGetUserAreaSizeHandler ()
    {
      if (cb_eepromGetUserAreaSize == null)
        cb_eepromGetUserAreaSize = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_EepromGetUserAreaSize);
      return cb_eepromGetUserAreaSize;
    }
    
    /// <summary>
    /// Returns the override's int to Java unchanged.
    /// </summary>
    static int n_EepromGetUserAreaSize (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.EepromGetUserAreaSize ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Plain int forwarded from Java eepromGetUserAreaSize; no managed caching, so each call asks
    /// Java again.
    /// </summary>
    [global::Android.Runtime.Register ("eepromGetUserAreaSize", "()I", "GetEepromGetUserAreaSizeHandler")]
    public virtual unsafe int EepromGetUserAreaSize ()
    {
      const string __id = "eepromGetUserAreaSize.()I";
      return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the eepromRead connector.
    /// </summary>
    static global::System.Delegate? cb_eepromRead;
    #pragma warning disable 0169
    static Delegate GetEepromReadHandler ()
    {
      if (cb_eepromRead == null)
        cb_eepromRead = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_EepromRead);
      return cb_eepromRead;
    }
    
    /// <summary>
    /// Returns a new local reference to the FT_EEPROM produced by the override, or a null reference
    /// when it is null.
    /// </summary>
    static IntPtr n_EepromRead (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return JNIEnv.ToLocalJniHandle (__this.EepromRead ());
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Each call wraps the object Java returns using TransferLocalRef. The local reference from the
    /// call is released, and only the managed wrapper keeps the object reachable.
    /// </summary>
    [global::Android.Runtime.Register ("eepromRead", "()Lcom/calvolor/j2xx/FT_EEPROM;", "GetEepromReadHandler")]
    public virtual unsafe global::Com.Calvolor.J2xx.FT_EEPROM? EepromRead ()
    {
      const string __id = "eepromRead.()Lcom/calvolor/j2xx/FT_EEPROM;";
      return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_EEPROM> (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null).Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
    }
    
    /// <summary>
    /// Delegate cache for the eepromReadUserArea connector.
    /// </summary>
    static global::System.Delegate? cb_eepromReadUserArea_I;
#pragma warning restore 0649
    
    static Delegate GetEepromReadUserArea_IHandler ()
    {
      if (cb_eepromReadUserArea_I == null)
        cb_eepromReadUserArea_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_EepromReadUserArea_I);
      return cb_eepromReadUserArea_I;
    }
    
    /// <summary>
    /// Converts the override's byte[] into a new Java array and returns it. The managed array is
    /// not linked to it afterwards, and a null result becomes a null Java reference.
    /// </summary>
    static IntPtr n_EepromReadUserArea_I (nint jnienv, nint native__this, int length)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return JNIEnv.NewArray (__this.EepromReadUserArea (length));
    }
    
    /// <summary>
    /// length is passed along as an int; the size of the returned array is whatever Java returns,
    /// not length itself. GetArray with TransferLocalRef copies the Java array into a new byte[]
    /// and releases the reference, and a null Java result gives null.
    /// </summary>
    [global::Android.Runtime.Register ("eepromReadUserArea", "(I)[B", "GetEepromReadUserArea_IHandler")]
    public unsafe virtual byte[]? EepromReadUserArea (int length)
    {
      const string __id = "eepromReadUserArea.(I)[B";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (length);
      return (byte[]?) global::Android.Runtime.JNIEnv.GetArray (_members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args).Handle, Android.Runtime.JniHandleOwnership.TransferLocalRef, typeof (byte));
    }
    
    /// <summary>
    /// Delegate cache for the eepromReadWord connector.
    /// </summary>
    static global::System.Delegate? cb_eepromReadWord_S;
#pragma warning restore 0649
    
    static Delegate GetEepromReadWord_SHandler ()
    {
      if (cb_eepromReadWord_S == null)
        cb_eepromReadWord_S = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPS_I) n_EepromReadWord_S);
      return cb_eepromReadWord_S;
    }
    
    /// <summary>
    /// The offset arrives as a Java short, and the override's int goes back as a Java int.
    /// </summary>
    static int n_EepromReadWord_S (nint jnienv, nint native__this, short offset)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.EepromReadWord (offset);
    }
    
    /// <summary>
    /// offset is a signed 16-bit value, so offsets from 0x8000 upward must be passed with a cast;
    /// for example, unchecked((short)0x8000) is -32768. The int result is returned exactly as Java
    /// gives it.
    /// </summary>
    [global::Android.Runtime.Register ("eepromReadWord", "(S)I", "GetEepromReadWord_SHandler")]
    public unsafe virtual int EepromReadWord (short offset)
    {
      const string __id = "eepromReadWord.(S)I";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (offset);
      return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the eepromWrite connector.
    /// </summary>
    static global::System.Delegate? cb_eepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_;
#pragma warning restore 0649
    
    static Delegate GetEepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_Handler ()
    {
      if (cb_eepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_ == null)
        cb_eepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_S) n_EepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_);
      return cb_eepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_;
    }
    
    /// <summary>
    /// GetObject with DoNotTransfer wraps the caller's FT_EEPROM reference without owning it; a
    /// null reference from Java becomes a null eeData for the override.
    /// </summary>
    static short n_EepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_ (nint jnienv, nint native__this, nint native_eeData)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      global::Com.Calvolor.J2xx.FT_EEPROM? eeData = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_EEPROM> (native_eeData, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
      return __this.EepromWrite (eeData);
    }
    
    /// <summary>
    /// Passes eeData by its JNI handle, or a null reference when eeData is null, and returns Java's
    /// short result unchanged.
    /// </summary>
    [global::Android.Runtime.Register ("eepromWrite", "(Lcom/calvolor/j2xx/FT_EEPROM;)S", "GetEepromWrite_Lcom_calvolor_j2xx_FT_EEPROM_Handler")]
    public unsafe virtual short EepromWrite (global::Com.Calvolor.J2xx.FT_EEPROM? eeData)
    {
      const string __id = "eepromWrite.(Lcom/calvolor/j2xx/FT_EEPROM;)S";
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [1];
        __args [0] = new JniArgumentValue (eeData is null ? IntPtr.Zero : ((global::Java.Lang.Object) eeData).Handle);
        return _members.InstanceMethods.InvokeVirtualInt16Method (__id, this, __args);
      } finally {
        // Only eeData's raw handle went into the argument block. Keeping the wrapper reachable
        // until here stops it from being collected, with its handle released, while Java is still
        // using it.
        GC.KeepAlive (eeData);
      }
    }
    
    /// <summary>
    /// Delegate cache for the eepromWriteUserArea connector.
    /// </summary>
    static global::System.Delegate? cb_eepromWriteUserArea_arrayB;
#pragma warning restore 0649
    
    static Delegate GetEepromWriteUserArea_arrayBHandler ()
    {
      if (cb_eepromWriteUserArea_arrayB == null)
        cb_eepromWriteUserArea_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_EepromWriteUserArea_arrayB);
      return cb_eepromWriteUserArea_arrayB;
    }
    
    /// <summary>
    /// The managed copy of data goes to the override and is then written back over the Java array,
    /// so any change the override makes is visible to the Java caller.
    /// </summary>
    static int n_EepromWriteUserArea_arrayB (nint jnienv, nint native__this, nint native_data)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.EepromWriteUserArea (data);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// data is copied into a new Java array for the call and copied back afterwards. With a null
    /// data, no array is created, and nothing is copied back or deleted.
    /// </summary>
    [global::Android.Runtime.Register ("eepromWriteUserArea", "([B)I", "GetEepromWriteUserArea_arrayBHandler")]
    public unsafe virtual int EepromWriteUserArea (byte[]? data)
    {
      const string __id = "eepromWriteUserArea.([B)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [1];
        __args [0] = new JniArgumentValue (native_data);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the eepromWriteWord connector.
    /// </summary>
    static global::System.Delegate? cb_eepromWriteWord_SS;
#pragma warning restore 0649
    
    static Delegate GetEepromWriteWord_SSHandler ()
    {
      if (cb_eepromWriteWord_SS == null)
        cb_eepromWriteWord_SS = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPSS_Z) n_EepromWriteWord_SS);
      return cb_eepromWriteWord_SS;
    }
    
    /// <summary>
    /// Both shorts arrive in signature order and go straight to the override.
    /// </summary>
    static bool n_EepromWriteWord_SS (nint jnienv, nint native__this, short address, short data)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.EepromWriteWord (address, data);
    }
    
    /// <summary>
    /// address and data must stay in that order in the argument block. Both are shorts, so a swap
    /// would not be caught and would send the data word as the address.
    /// </summary>
    [global::Android.Runtime.Register ("eepromWriteWord", "(SS)Z", "GetEepromWriteWord_SSHandler")]
    public unsafe virtual bool EepromWriteWord (short address, short data)
    {
      const string __id = "eepromWriteWord.(SS)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [2];
      __args [0] = new JniArgumentValue (address);
      __args [1] = new JniArgumentValue (data);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the purge connector.
    /// </summary>
    static global::System.Delegate? cb_purge_B;
#pragma warning restore 0649
    
    static Delegate GetPurge_BHandler ()
    {
      if (cb_purge_B == null)
        cb_purge_B = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPB_Z) n_Purge_B);
      return cb_purge_B;
    }
    
    /// <summary>
    /// Forwards the Java byte flags unchanged to the managed override.
    /// </summary>
    static bool n_Purge_B (nint jnienv, nint native__this, sbyte flags)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.Purge (flags);
    }
    
    /// <summary>
    /// flags is a Java byte, so a flag set with bit 7 on needs an unchecked cast; for example,
    /// unchecked((sbyte)0x81) is -127.
    /// </summary>
    [global::Android.Runtime.Register ("purge", "(B)Z", "GetPurge_BHandler")]
    public unsafe virtual bool Purge (sbyte flags)
    {
      const string __id = "purge.(B)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (flags);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the single-array read connector.
    /// </summary>
    static global::System.Delegate? cb_read_arrayB;
#pragma warning restore 0649
    
    static Delegate GetRead_arrayBHandler ()
    {
      if (cb_read_arrayB == null)
        cb_read_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_Read_arrayB);
      return cb_read_arrayB;
    }
    
    /// <summary>
    /// Lets a managed override of Read fill the Java caller's buffer. The Java array is copied in,
    /// the override writes into the managed copy, and the copy back transfers those bytes to Java.
    /// </summary>
    static int n_Read_arrayB (nint jnienv, nint native__this, nint native_data)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Read (data);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// The copy back in the finally block is what makes bytes that Java reads into its array appear
    /// in data; the returned int is Java's own result. For example, a 32-byte data goes over as a
    /// 32-element Java array, and afterwards all 32 elements are copied back, including any the
    /// Java side left untouched.
    /// </summary>
    [global::Android.Runtime.Register ("read", "([B)I", "GetRead_arrayBHandler")]
    public unsafe virtual int Read (byte[]? data)
    {
      const string __id = "read.([B)I";
      // The Java array is created before the try, so if this allocation fails the finally never
      // runs; at that point there is no array reference to delete.
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [1];
        __args [0] = new JniArgumentValue (native_data);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the array-plus-length read connector.
    /// </summary>
    static global::System.Delegate? cb_read_arrayBI;
#pragma warning restore 0649
    
    static Delegate GetRead_arrayBIHandler ()
    {
      if (cb_read_arrayBI == null)
        cb_read_arrayBI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_I) n_Read_arrayBI);
      return cb_read_arrayBI;
    }
    
    /// <summary>
    /// Same round trip as n_Read_arrayB, with length passed through as an int.
    /// </summary>
    static int n_Read_arrayBI (nint jnienv, nint native__this, nint native_data, int length)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Read (data, length);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// length travels beside the array and is not checked against data.Length. The whole array is
    /// copied both ways regardless; for example, length 4 with a 512-byte data still copies 512
    /// bytes each way.
    /// </summary>
    [global::Android.Runtime.Register ("read", "([BI)I", "GetRead_arrayBIHandler")]
    public unsafe virtual int Read (byte[]? data, int length)
    {
      const string __id = "read.([BI)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [2];
        __args [0] = new JniArgumentValue (native_data);
        __args [1] = new JniArgumentValue (length);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the read overload that also takes wait_ms.
    /// </summary>
    static global::System.Delegate? cb_read_arrayBIJ;
#pragma warning restore 0649
    
    static Delegate GetRead_arrayBIJHandler ()
    {
      if (cb_read_arrayBIJ == null)
        cb_read_arrayBIJ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIJ_I) n_Read_arrayBIJ);
      return cb_read_arrayBIJ;
    }
    
    /// <summary>
    /// wait_ms arrives as a Java long and reaches the override without narrowing.
    /// </summary>
    static int n_Read_arrayBIJ (nint jnienv, nint native__this, nint native_data, int length, long wait_ms)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Read (data, length, wait_ms);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// wait_ms is a 64-bit Java long, so any long value reaches Java unchanged. The slots follow
    /// the signature order: data, length, wait_ms.
    /// </summary>
    [global::Android.Runtime.Register ("read", "([BIJ)I", "GetRead_arrayBIJHandler")]
    public unsafe virtual int Read (byte[]? data, int length, long wait_ms)
    {
      const string __id = "read.([BIJ)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [3];
        __args [0] = new JniArgumentValue (native_data);
        __args [1] = new JniArgumentValue (length);
        __args [2] = new JniArgumentValue (wait_ms);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the readBufferFull connector.
    /// </summary>
    static global::System.Delegate? cb_readBufferFull;
    #pragma warning disable 0169
    static Delegate GetReadBufferFullHandler ()
    {
      if (cb_readBufferFull == null)
        cb_readBufferFull = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ReadBufferFull);
      return cb_readBufferFull;
    }
    
    /// <summary>
    /// Returns the boolean from a managed override of ReadBufferFull.
    /// </summary>
    static bool n_ReadBufferFull (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ReadBufferFull ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Asks Java on each call; no managed state records the answer.
    /// </summary>
    [global::Android.Runtime.Register ("readBufferFull", "()Z", "GetReadBufferFullHandler")]
    public virtual unsafe bool ReadBufferFull ()
    {
      const string __id = "readBufferFull.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the resetDevice connector.
    /// </summary>
    static global::System.Delegate? cb_resetDevice;
    #pragma warning disable 0169
    static Delegate GetResetDeviceHandler ()
    {
      if (cb_resetDevice == null)
        cb_resetDevice = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_ResetDevice);
      return cb_resetDevice;
    }
    
    /// <summary>
    /// Passes the override's boolean back as the result of resetDevice.
    /// </summary>
    static bool n_ResetDevice (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.ResetDevice ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Java's boolean is returned as is, with no managed-side retry.
    /// </summary>
    [global::Android.Runtime.Register ("resetDevice", "()Z", "GetResetDeviceHandler")]
    public virtual unsafe bool ResetDevice ()
    {
      const string __id = "resetDevice.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the restartInTask connector.
    /// </summary>
    static global::System.Delegate? cb_restartInTask;
    #pragma warning disable 0169
    static Delegate GetRestartInTaskHandler ()
    {
      if (cb_restartInTask == null)
        cb_restartInTask = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_RestartInTask);
      return cb_restartInTask;
    }
    
    /// <summary>
    /// Void call into a managed override; nothing goes back to Java except a possible exception.
    /// </summary>
    static void n_RestartInTask (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      __this.RestartInTask ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// No arguments and no result, so only an exception can tell the caller that something went
    /// wrong.
    /// </summary>
    [global::Android.Runtime.Register ("restartInTask", "()V", "GetRestartInTaskHandler")]
    public virtual unsafe void RestartInTask ()
    {
      const string __id = "restartInTask.()V";
      _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the setBaudRate connector.
    /// </summary>
    static global::System.Delegate? cb_setBaudRate_I;
#pragma warning restore 0649
    
    static Delegate GetSetBaudRate_IHandler ()
    {
      if (cb_setBaudRate_I == null)
        cb_setBaudRate_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_Z) n_SetBaudRate_I);
      return cb_setBaudRate_I;
    }
    
    /// <summary>
    /// The int rate reaches the override unchanged, and its boolean goes back to Java.
    /// </summary>
    static bool n_SetBaudRate_I (nint jnienv, nint native__this, int baudRate)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetBaudRate (baudRate);
    }
    
    /// <summary>
    /// baudRate is a full 32-bit int, so a rate such as 115200 passes without any cast; Java's
    /// boolean result is returned as is.
    /// </summary>
    [global::Android.Runtime.Register ("setBaudRate", "(I)Z", "GetSetBaudRate_IHandler")]
    public unsafe virtual bool SetBaudRate (int baudRate)
    {
      const string __id = "setBaudRate.(I)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (baudRate);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setBitMode connector.
    /// </summary>
    static global::System.Delegate? cb_setBitMode_BB;
#pragma warning restore 0649
    
    static Delegate GetSetBitMode_BBHandler ()
    {
      if (cb_setBitMode_BB == null)
        cb_setBitMode_BB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPBB_Z) n_SetBitMode_BB);
      return cb_setBitMode_BB;
    }
    
    /// <summary>
    /// mask and bitMode arrive as Java bytes in signature order.
    /// </summary>
    static bool n_SetBitMode_BB (nint jnienv, nint native__this, sbyte mask, sbyte bitMode)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetBitMode (mask, bitMode);
    }
    
    /// <summary>
    /// mask goes first and bitMode second, both as Java bytes; a mask of 0xFF must be passed as
    /// unchecked((sbyte)0xFF), which is -1.
    /// </summary>
    [global::Android.Runtime.Register ("setBitMode", "(BB)Z", "GetSetBitMode_BBHandler")]
    public unsafe virtual bool SetBitMode (sbyte mask, sbyte bitMode)
    {
      const string __id = "setBitMode.(BB)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [2];
      __args [0] = new JniArgumentValue (mask);
      __args [1] = new JniArgumentValue (bitMode);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setBreakOff connector.
    /// </summary>
    static global::System.Delegate? cb_setBreakOff;
    #pragma warning disable 0169
    static Delegate GetSetBreakOffHandler ()
    {
      if (cb_setBreakOff == null)
        cb_setBreakOff = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_SetBreakOff);
      return cb_setBreakOff;
    }
    
    /// <summary>
    /// Returns the override's boolean for setBreakOff.
    /// </summary>
    static bool n_SetBreakOff (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetBreakOff ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// No arguments and a boolean from Java; the wrapper keeps no record of break state, so it does
    /// not check calls against SetBreakOn.
    /// </summary>
    [global::Android.Runtime.Register ("setBreakOff", "()Z", "GetSetBreakOffHandler")]
    public virtual unsafe bool SetBreakOff ()
    {
      const string __id = "setBreakOff.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the setBreakOn connector.
    /// </summary>
    static global::System.Delegate? cb_setBreakOn;
    #pragma warning disable 0169
    static Delegate GetSetBreakOnHandler ()
    {
      if (cb_setBreakOn == null)
        cb_setBreakOn = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_SetBreakOn);
      return cb_setBreakOn;
    }
    
    /// <summary>
    /// Returns the override's boolean for setBreakOn.
    /// </summary>
    static bool n_SetBreakOn (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetBreakOn ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Forwards to Java setBreakOn and returns its boolean unchanged.
    /// </summary>
    [global::Android.Runtime.Register ("setBreakOn", "()Z", "GetSetBreakOnHandler")]
    public virtual unsafe bool SetBreakOn ()
    {
      const string __id = "setBreakOn.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the four-byte setChars connector.
    /// </summary>
    static global::System.Delegate? cb_setChars_BBBB;
#pragma warning restore 0649
    
    static Delegate GetSetChars_BBBBHandler ()
    {
      if (cb_setChars_BBBB == null)
        cb_setChars_BBBB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPBBBB_Z) n_SetChars_BBBB);
      return cb_setChars_BBBB;
    }
    
    /// <summary>
    /// All four Java bytes reach the override in the order Java passed them.
    /// </summary>
    static bool n_SetChars_BBBB (nint jnienv, nint native__this, sbyte eventChar, sbyte eventCharEnable, sbyte errorChar, sbyte errorCharEnable)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetChars (eventChar, eventCharEnable, errorChar, errorCharEnable);
    }
    
    /// <summary>
    /// Four Java bytes in the order eventChar, eventCharEnable, errorChar, errorCharEnable. Because
    /// all four share a type, their order is the only thing that keeps them apart.
    /// </summary>
    [global::Android.Runtime.Register ("setChars", "(BBBB)Z", "GetSetChars_BBBBHandler")]
    public unsafe virtual bool SetChars (sbyte eventChar, sbyte eventCharEnable, sbyte errorChar, sbyte errorCharEnable)
    {
      const string __id = "setChars.(BBBB)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [4];
      __args [0] = new JniArgumentValue (eventChar);
      __args [1] = new JniArgumentValue (eventCharEnable);
      __args [2] = new JniArgumentValue (errorChar);
      __args [3] = new JniArgumentValue (errorCharEnable);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setDataCharacteristics connector.
    /// </summary>
    static global::System.Delegate? cb_setDataCharacteristics_BBB;
#pragma warning restore 0649
    
    static Delegate GetSetDataCharacteristics_BBBHandler ()
    {
      if (cb_setDataCharacteristics_BBB == null)
        cb_setDataCharacteristics_BBB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPBBB_Z) n_SetDataCharacteristics_BBB);
      return cb_setDataCharacteristics_BBB;
    }
    
    /// <summary>
    /// Forwards the three Java bytes to the managed override unchanged.
    /// </summary>
    static bool n_SetDataCharacteristics_BBB (nint jnienv, nint native__this, sbyte dataBits, sbyte stopBits, sbyte parity)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetDataCharacteristics (dataBits, stopBits, parity);
    }
    
    /// <summary>
    /// dataBits, stopBits and parity each travel as a Java byte in that order; the wrapper forwards
    /// the numbers without checking their range.
    /// </summary>
    [global::Android.Runtime.Register ("setDataCharacteristics", "(BBB)Z", "GetSetDataCharacteristics_BBBHandler")]
    public unsafe virtual bool SetDataCharacteristics (sbyte dataBits, sbyte stopBits, sbyte parity)
    {
      const string __id = "setDataCharacteristics.(BBB)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [3];
      __args [0] = new JniArgumentValue (dataBits);
      __args [1] = new JniArgumentValue (stopBits);
      __args [2] = new JniArgumentValue (parity);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setDriverParameters connector.
    /// </summary>
    static global::System.Delegate? cb_setDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning restore 0649
    
    static Delegate GetSetDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
    {
      if (cb_setDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ == null)
        cb_setDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_V) n_SetDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_);
      return cb_setDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
    }
    
    /// <summary>
    /// Wraps the Java parameters object without owning the caller's reference, then lets the
    /// managed override handle it; nothing is returned to Java.
    /// </summary>
    static void n_SetDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ (nint jnienv, nint native__this, nint native__params)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      global::Com.Calvolor.J2xx.D2xxManager.DriverParameters _params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      __this.SetDriverParameters (_params);
    }
    
    /// <summary>
    /// Protected, so only subclasses can call it. params crosses by its handle, and null crosses as
    /// a null reference.
    /// </summary>
    [global::Android.Runtime.Register ("setDriverParameters", "(Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)V", "GetSetDriverParameters_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
    protected virtual unsafe void SetDriverParameters (global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
    {
      const string __id = "setDriverParameters.(Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)V";
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [1];
        __args [0] = new JniArgumentValue (@params is null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
        _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
      } finally {
        // Keeps the parameters wrapper alive until Java has finished with the handle copied into
        // the argument block.
        GC.KeepAlive (@params);
      }
    }
    
    /// <summary>
    /// Delegate cache for the setDtr connector.
    /// </summary>
    static global::System.Delegate? cb_setDtr;
    #pragma warning disable 0169
    static Delegate GetSetDtrHandler ()
    {
      if (cb_setDtr == null)
        cb_setDtr = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_SetDtr);
      return cb_setDtr;
    }
    
    /// <summary>
    /// Returns the override's boolean for setDtr.
    /// </summary>
    static bool n_SetDtr (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetDtr ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Forwards to Java setDtr and passes its boolean back unchanged.
    /// </summary>
    [global::Android.Runtime.Register ("setDtr", "()Z", "GetSetDtrHandler")]
    public virtual unsafe bool SetDtr ()
    {
      const string __id = "setDtr.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the setEventNotification connector.
    /// </summary>
    static global::System.Delegate? cb_setEventNotification_J;
#pragma warning restore 0649
    
    static Delegate GetSetEventNotification_JHandler ()
    {
      if (cb_setEventNotification_J == null)
        cb_setEventNotification_J = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPJ_Z) n_SetEventNotification_J);
      return cb_setEventNotification_J;
    }
    
    /// <summary>
    /// Mask arrives as a 64-bit Java long and reaches the override unchanged.
    /// </summary>
    static bool n_SetEventNotification_J (nint jnienv, nint native__this, long Mask)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetEventNotification (Mask);
    }
    
    /// <summary>
    /// Mask is a 64-bit Java long, so every bit of the C# long reaches Java as is; the boolean
    /// result comes straight back.
    /// </summary>
    [global::Android.Runtime.Register ("setEventNotification", "(J)Z", "GetSetEventNotification_JHandler")]
    public unsafe virtual bool SetEventNotification (long Mask)
    {
      const string __id = "setEventNotification.(J)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (Mask);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setFlowControl connector.
    /// </summary>
    static global::System.Delegate? cb_setFlowControl_SBB;
#pragma warning restore 0649
    
    static Delegate GetSetFlowControl_SBBHandler ()
    {
      if (cb_setFlowControl_SBB == null)
        cb_setFlowControl_SBB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPSBB_Z) n_SetFlowControl_SBB);
      return cb_setFlowControl_SBB;
    }
    
    /// <summary>
    /// The short and two bytes reach the override in signature order.
    /// </summary>
    static bool n_SetFlowControl_SBB (nint jnienv, nint native__this, short flowControl, sbyte xon, sbyte xoff)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetFlowControl (flowControl, xon, xoff);
    }
    
    /// <summary>
    /// With signature (SBB)Z, flowControl is a Java short and xon and xoff are Java bytes; a
    /// character code above 0x7F needs an unchecked sbyte cast, for example unchecked((sbyte)0x91)
    /// is -111.
    /// </summary>
    [global::Android.Runtime.Register ("setFlowControl", "(SBB)Z", "GetSetFlowControl_SBBHandler")]
    public unsafe virtual bool SetFlowControl (short flowControl, sbyte xon, sbyte xoff)
    {
      const string __id = "setFlowControl.(SBB)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [3];
      __args [0] = new JniArgumentValue (flowControl);
      __args [1] = new JniArgumentValue (xon);
      __args [2] = new JniArgumentValue (xoff);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setLatencyTimer connector.
    /// </summary>
    static global::System.Delegate? cb_setLatencyTimer_B;
#pragma warning restore 0649
    
    static Delegate GetSetLatencyTimer_BHandler ()
    {
      if (cb_setLatencyTimer_B == null)
        cb_setLatencyTimer_B = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPB_Z) n_SetLatencyTimer_B);
      return cb_setLatencyTimer_B;
    }
    
    /// <summary>
    /// Forwards the Java byte latency to the managed override.
    /// </summary>
    static bool n_SetLatencyTimer_B (nint jnienv, nint native__this, sbyte latency)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetLatencyTimer (latency);
    }
    
    /// <summary>
    /// latency is a signed Java byte, so 255 must be passed as unchecked((sbyte)255), which is -1,
    /// while 0 to 127 pass as written.
    /// </summary>
    [global::Android.Runtime.Register ("setLatencyTimer", "(B)Z", "GetSetLatencyTimer_BHandler")]
    public unsafe virtual bool SetLatencyTimer (sbyte latency)
    {
      const string __id = "setLatencyTimer.(B)Z";
      JniArgumentValue* __args = stackalloc JniArgumentValue [1];
      __args [0] = new JniArgumentValue (latency);
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
    }
    
    /// <summary>
    /// Delegate cache for the setRts connector.
    /// </summary>
    static global::System.Delegate? cb_setRts;
    #pragma warning disable 0169
    static Delegate GetSetRtsHandler ()
    {
      if (cb_setRts == null)
        cb_setRts = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_SetRts);
      return cb_setRts;
    }
    
    /// <summary>
    /// Returns the override's boolean for setRts.
    /// </summary>
    static bool n_SetRts (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.SetRts ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Forwards to Java setRts and returns its boolean unchanged.
    /// </summary>
    [global::Android.Runtime.Register ("setRts", "()Z", "GetSetRtsHandler")]
    public virtual unsafe bool SetRts ()
    {
      const string __id = "setRts.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the stopInTask connector.
    /// </summary>
    static global::System.Delegate? cb_stopInTask;
    #pragma warning disable 0169
    static Delegate GetStopInTaskHandler ()
    {
      if (cb_stopInTask == null)
        cb_stopInTask = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_V) n_StopInTask);
      return cb_stopInTask;
    }
    
    /// <summary>
    /// Void call into a managed override of StopInTask.
    /// </summary>
    static void n_StopInTask (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      __this.StopInTask ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// No arguments and no result; the wrapper keeps no flag of its own, so StoppedInTask has to
    /// ask Java.
    /// </summary>
    [global::Android.Runtime.Register ("stopInTask", "()V", "GetStopInTaskHandler")]
    public virtual unsafe void StopInTask ()
    {
      const string __id = "stopInTask.()V";
      _members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the stoppedInTask connector.
    /// </summary>
    static global::System.Delegate? cb_stoppedInTask;
    #pragma warning disable 0169
    static Delegate GetStoppedInTaskHandler ()
    {
      if (cb_stoppedInTask == null)
        cb_stoppedInTask = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_StoppedInTask);
      return cb_stoppedInTask;
    }
    
    /// <summary>
    /// Returns the override's boolean for stoppedInTask.
    /// </summary>
    static bool n_StoppedInTask (nint jnienv, nint native__this)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      return __this.StoppedInTask ();
    }
    #pragma warning restore 0169
    
    /// <summary>
    /// Read from Java on every call; no managed state links it to StopInTask or RestartInTask.
    /// </summary>
    [global::Android.Runtime.Register ("stoppedInTask", "()Z", "GetStoppedInTaskHandler")]
    public virtual unsafe bool StoppedInTask ()
    {
      const string __id = "stoppedInTask.()Z";
      return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
    }
    
    /// <summary>
    /// Delegate cache for the single-array write connector.
    /// </summary>
    static global::System.Delegate? cb_write_arrayB;
#pragma warning restore 0649
    
    static Delegate GetWrite_arrayBHandler ()
    {
      if (cb_write_arrayB == null)
        cb_write_arrayB = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_Write_arrayB);
      return cb_write_arrayB;
    }
    
    /// <summary>
    /// Copies the Java array in for the override and writes the managed array back over it
    /// afterwards.
    /// </summary>
    static int n_Write_arrayB (nint jnienv, nint native__this, nint native_data)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Write (data);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// data is copied to a Java array for the call and copied back afterwards, so data ends up
    /// holding the Java array's contents as they are after the call. The int result is Java's.
    /// </summary>
    [global::Android.Runtime.Register ("write", "([B)I", "GetWrite_arrayBHandler")]
    public unsafe virtual int Write (byte[]? data)
    {
      const string __id = "write.([B)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [1];
        __args [0] = new JniArgumentValue (native_data);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the array-plus-length write connector.
    /// </summary>
    static global::System.Delegate? cb_write_arrayBI;
#pragma warning restore 0649
    
    static Delegate GetWrite_arrayBIHandler ()
    {
      if (cb_write_arrayBI == null)
        cb_write_arrayBI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_I) n_Write_arrayBI);
      return cb_write_arrayBI;
    }
    
    /// <summary>
    /// Same array round trip as n_Write_arrayB, with length passed through.
    /// </summary>
    static int n_Write_arrayBI (nint jnienv, nint native__this, nint native_data, int length)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Write (data, length);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    /// <summary>
    /// length is not compared with data.Length; all of data crosses in both directions whatever
    /// length says.
    /// </summary>
    [global::Android.Runtime.Register ("write", "([BI)I", "GetWrite_arrayBIHandler")]
    public unsafe virtual int Write (byte[]? data, int length)
    {
      const string __id = "write.([BI)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [2];
        __args [0] = new JniArgumentValue (native_data);
        __args [1] = new JniArgumentValue (length);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Delegate cache for the write overload that also takes a boolean.
    /// </summary>
    static global::System.Delegate? cb_write_arrayBIZ;
#pragma warning restore 0649
    
    static Delegate GetWrite_arrayBIZHandler ()
    {
      if (cb_write_arrayBIZ == null)
        cb_write_arrayBIZ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIZ_I) n_Write_arrayBIZ);
      return cb_write_arrayBIZ;
    }
    
    /// <summary>
    /// wait arrives as a Java boolean after the array and length.
    /// </summary>
    static int n_Write_arrayBIZ (nint jnienv, nint native__this, nint native_data, int length, bool wait)
    {
      global::Com.Calvolor.J2xx.FT_Device __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
      byte[]? data = (byte[]?) global::Android.Runtime.JNIEnv.GetArray (native_data, Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (byte))!;
      int __ret = __this.Write (data, length, wait);
      if (data is not null)
        global::Android.Runtime.JNIEnv.CopyArray (data, native_data);
      return __ret;
    }
    
    [global::Android.Runtime.Register ("write", "([BIZ)I", "GetWrite_arrayBIZHandler")]
    public unsafe virtual int Write (byte[]? data, int length, bool wait)
    {
      const string __id = "write.([BIZ)I";
      IntPtr native_data = global::Android.Runtime.JNIEnv.NewArray (data);
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [3];
        __args [0] = new JniArgumentValue (native_data);
        __args [1] = new JniArgumentValue (length);
        __args [2] = new JniArgumentValue (wait);
        return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
      } finally {
        if (data != null) {
          global::Android.Runtime.JNIEnv.CopyArray (native_data, data);
          global::Android.Runtime.JNIEnv.DeleteLocalRef (native_data);
        }
        GC.KeepAlive (data);
      }
    }
    
    /// <summary>
    /// Binding table for the named Java class and this managed type. Every forwarding member and
    /// the constructor look up their Java method in it by their __id string, and it holds the
    /// cached class reference used by class_ref and ThresholdClass. Being static readonly, it is
    /// initialized before any member of FT_Device uses it.
    /// </summary>
    static readonly JniPeerMembers _members = new XAPeerMembers ("com/calvolor/j2xx/FT_Device", typeof (FT_Device));
    
    /// <summary>
    /// new hides the inherited class_ref, so code reading FT_Device.class_ref gets this class's JNI
    /// class handle rather than the base type's.
    /// </summary>
    internal static new nint class_ref {
      get {
        return _members.JniPeerType.PeerReference.Handle;
      }
    }
    
    [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
    public override global::Java.Interop.JniPeerMembers JniPeerMembers {
      [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
      get {
        return _members;
      }
    }
    
    [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
    protected override nint ThresholdClass {
      [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
      get {
        return _members.JniPeerType.PeerReference.Handle;
      }
    }
    
    [global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
    protected override global::System.Type ThresholdType {
      [global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
      get {
        return _members.ManagedPeerType;
      }
    }
    
    /// <summary>
    /// Used by the runtime to wrap an existing Java object, such as one returned from a JNI call;
    /// transfer says whether the wrapper takes over the given reference.
    /// </summary>
    protected FT_Device (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
    
    // Metadata.xml XPath constructor reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='FT_Device']/constructor[@name='FT_Device' and count(parameter)=4 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.hardware.usb.UsbManager'] and parameter[3][@type='android.hardware.usb.UsbDevice'] and parameter[4][@type='android.hardware.usb.UsbInterface']]"
    [global::Android.Runtime.Register (".ctor", "(Landroid/content/Context;Landroid/hardware/usb/UsbManager;Landroid/hardware/usb/UsbDevice;Landroid/hardware/usb/UsbInterface;)V", "")]
    public unsafe FT_Device (global::Android.Content.Context? parentContext, global::Android.Hardware.Usb.UsbManager? usbManager, global::Android.Hardware.Usb.UsbDevice? dev, global::Android.Hardware.Usb.UsbInterface? itf) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
      // The handle can already be set when the Java side created the object first and the runtime
      // is building its managed peer. In that case the Java constructor has already run and must
      // not run a second time.
      if (((global::Java.Lang.Object) this).Handle != IntPtr.Zero)
        return;
      
      const string __id = "(Landroid/content/Context;Landroid/hardware/usb/UsbManager;Landroid/hardware/usb/UsbDevice;Landroid/hardware/usb/UsbInterface;)V";
      try {
        JniArgumentValue* __args = stackalloc JniArgumentValue [4];
        // Each argument crosses as its JNI handle, or as a null reference when null, in the
        // signature order Context, UsbManager, UsbDevice, UsbInterface.
        __args [0] = new JniArgumentValue (parentContext is null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
        __args [1] = new JniArgumentValue (usbManager is null ? IntPtr.Zero : ((global::Java.Lang.Object) usbManager).Handle);
        __args [2] = new JniArgumentValue (dev is null ? IntPtr.Zero : ((global::Java.Lang.Object) dev).Handle);
        __args [3] = new JniArgumentValue (itf is null ? IntPtr.Zero : ((global::Java.Lang.Object) itf).Handle);
        // StartCreateInstance receives the runtime type, so a managed subclass gets an instance of
        // its own Java type rather than of FT_Device's Java class.
        var __r = _members.InstanceMethods.StartCreateInstance (__id, ((object) this).GetType (), __args);
        // Stores the handle and takes ownership of the local reference before
        // FinishCreateInstance. For a managed subclass, the Java constructor runs in that second
        // step, so this peer is already registered and overridden methods called during
        // construction can find it.
        SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
        _members.InstanceMethods.FinishCreateInstance (__id, this, __args);
      } finally {
        // The four argument wrappers stay reachable until the Java constructor has finished with
        // their handles, even if creation throws.
        GC.KeepAlive (parentContext);
        GC.KeepAlive (usbManager);
        GC.KeepAlive (dev);
        GC.KeepAlive (itf);
      }
    }
    
  }
}
