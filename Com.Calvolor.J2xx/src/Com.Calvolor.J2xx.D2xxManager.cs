/*
 * Binds the Java D2xxManager class so managed code can list attached devices, open them and change
 * manager settings. Calls from managed code go through _members: each public member fills a JNI
 * argument array, invokes the Java method named by its id string, and wraps any returned
 * reference. For calls the other way, each overridable member has a cached delegate, a handler
 * getter named in its Register attribute, and a static n_ method. When a managed subclass
 * overrides the member, Java's call lands in that n_ method, which finds the managed peer,
 * converts the arguments and runs the override. CreateDeviceInfoList, GetDeviceInfoList and
 * GetDeviceInfoListDetail deal in FtDeviceInfoListNode values, and the Open methods return
 * FT_Device wrappers.
 */
#pragma warning disable 1591

using System;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx {
	public partial class D2xxManager : global::Java.Lang.Object {

		/// <summary>
		/// Hides the base class_ref with this class's own JNI class reference from _members, so
		/// code in this assembly that asks D2xxManager for its class gets the D2xxManager one.
		/// </summary>
		internal static new global::System.IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}
		/// <summary>
		/// Declared nullable but assigned when the type initialises, so every member below uses it
		/// without a null check. It holds the Java class name and this managed type, and every call
		/// in this class is looked up through it by its id string.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers? _members = new global::Android.Runtime.XAPeerMembers ("com/calvolor/j2xx/D2xxManager", typeof (global::Com.Calvolor.J2xx.D2xxManager));
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		/// <summary>
		/// ThresholdClass and ThresholdType report to the Java.Lang.Object base which Java class
		/// and managed type this binding covers.
		/// </summary>
		[global::System.Diagnostics.DebuggerBrowsable (global::System.Diagnostics.DebuggerBrowsableState.Never)]
		[global::System.ComponentModel.EditorBrowsable (global::System.ComponentModel.EditorBrowsableState.Advanced)]
		protected override global::System.IntPtr ThresholdClass {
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
		/// This is the only constructor, so a manager is always a wrapper over an existing Java
		/// object, as GetInstance and the n_ methods produce through GetObject. transfer decides
		/// whether this wrapper takes over the reference.
		/// </summary>
		protected D2xxManager (IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// A static Java call, so it goes through StaticMethods with no instance. Because it is not
		/// virtual it has no handler, and a subclass cannot change what it returns.
		/// </summary>
		public static unsafe int LibraryVersion {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getLibraryVersion' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getLibraryVersion", "()I", "")]
			get {
				const string __id = "getLibraryVersion.()I";
				// With no arguments and no references to release, the finally block is empty.
				try {
					return _members.StaticMethods.InvokeInt32Method (__id, null);
				} finally {
				}
			}
		}

		/// <summary>
		/// Holds the delegate Java calls when a managed subclass overrides
		/// RequestPermissionSetting. It stays null until first asked for and is then reused.
		/// </summary>
		static Delegate? cb_getRequestPermissionSetting;
#pragma warning disable 0169
		/// <summary>
		/// Found by the name in the Register attribute below rather than called from C#, which is
		/// why the unused-member warning is turned off around it. CreateDelegate wraps
		/// n_GetRequestPermissionSetting so an exception thrown in managed code goes back to Java
		/// rather than crossing JNI unhandled.
		/// </summary>
		static Delegate GetGetRequestPermissionSettingHandler ()
		{
			if (cb_getRequestPermissionSetting is null)
				cb_getRequestPermissionSetting = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetRequestPermissionSetting);
			return cb_getRequestPermissionSetting;
		}

		static bool n_GetRequestPermissionSetting (IntPtr jnienv, IntPtr native__this)
		{
			// GetObject finds or creates the managed peer for the incoming Java this.
			// DoNotTransfer leaves that reference owned by Java, and the property read then runs
			// the managed override.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.RequestPermissionSetting;
		}
#pragma warning restore 0169

		public virtual unsafe bool RequestPermissionSetting {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getRequestPermissionSetting' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getRequestPermissionSetting", "()Z", "GetGetRequestPermissionSettingHandler")]
			get {
				const string __id = "getRequestPermissionSetting.()Z";
				try {
					// InvokeVirtualBooleanMethod calls virtually when this object is exactly
					// D2xxManager and non-virtually when it is a managed subclass. As a result,
					// base.RequestPermissionSetting inside an override reaches the Java getter
					// instead of looping back through the handler.
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_getUsbRegisterBroadcastSetting;
#pragma warning disable 0169
		static Delegate GetGetUsbRegisterBroadcastSettingHandler ()
		{
			if (cb_getUsbRegisterBroadcastSetting is null)
				cb_getUsbRegisterBroadcastSetting = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetUsbRegisterBroadcastSetting);
			return cb_getUsbRegisterBroadcastSetting;
		}

		static bool n_GetUsbRegisterBroadcastSetting (IntPtr jnienv, IntPtr native__this)
		{
			// Same peer lookup as the other n_ methods; the bool from the managed property is
			// returned to Java as the getter's result.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			return __this.UsbRegisterBroadcastSetting;
		}
#pragma warning restore 0169

		public virtual unsafe bool UsbRegisterBroadcastSetting {
			// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getUsbRegisterBroadcastSetting' and count(parameter)=0]"
			[global::Android.Runtime.Register ("getUsbRegisterBroadcastSetting", "()Z", "GetGetUsbRegisterBroadcastSettingHandler")]
			get {
				// getUsbRegisterBroadcastSetting with signature ()Z takes no arguments and returns
				// a Java boolean.
				const string __id = "getUsbRegisterBroadcastSetting.()Z";
				try {
					// Read from Java on every access, with no managed copy.
					return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
				} finally {
				}
			}
		}

		static Delegate? cb_addUsbDevice_Landroid_hardware_usb_UsbDevice_;
#pragma warning disable 0169
		static Delegate GetAddUsbDevice_Landroid_hardware_usb_UsbDevice_Handler ()
		{
			if (cb_addUsbDevice_Landroid_hardware_usb_UsbDevice_ is null)
				cb_addUsbDevice_Landroid_hardware_usb_UsbDevice_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_AddUsbDevice_Landroid_hardware_usb_UsbDevice_);
			return cb_addUsbDevice_Landroid_hardware_usb_UsbDevice_;
		}

		static int n_AddUsbDevice_Landroid_hardware_usb_UsbDevice_ (IntPtr jnienv, IntPtr native__this, IntPtr native_dev)
		{
			// The Java this is resolved to its managed peer without taking over Java's reference.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// dev arrives as a reference owned by Java. A null one becomes a null UsbDevice, which
			// the override must accept.
			var dev = global::Java.Lang.Object.GetObject<global::Android.Hardware.Usb.UsbDevice> (native_dev, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// The override's int is handed back to Java unchanged.
			return __this.AddUsbDevice (dev);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='addUsbDevice' and count(parameter)=1 and parameter[1][@type='android.hardware.usb.UsbDevice']]"
		[global::Android.Runtime.Register ("addUsbDevice", "(Landroid/hardware/usb/UsbDevice;)I", "GetAddUsbDevice_Landroid_hardware_usb_UsbDevice_Handler")]
		public virtual unsafe int AddUsbDevice (global::Android.Hardware.Usb.UsbDevice? dev)
		{
			const string __id = "addUsbDevice.(Landroid/hardware/usb/UsbDevice;)I";
			try {
				// The one-slot argument array lives on the stack, so it needs no freeing and is
				// gone when the method returns.
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// A null dev goes to Java as a null reference; otherwise the wrapper's existing
				// handle is passed with no new reference made.
				__args [0] = new JniArgumentValue ((object?) dev == null ? IntPtr.Zero : ((global::Java.Lang.Object) dev).Handle);
				// Returns the Java method's int as it is, and the managed side gives it no
				// meaning.
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				// Keeps dev reachable until the Java call has returned. Otherwise the wrapper
				// could be collected mid-call and its reference released while Java still uses the
				// raw handle passed above.
				global::System.GC.KeepAlive (dev);
			}
		}

		static Delegate? cb_createDeviceInfoList_Landroid_content_Context_;
#pragma warning disable 0169
		static Delegate GetCreateDeviceInfoList_Landroid_content_Context_Handler ()
		{
			if (cb_createDeviceInfoList_Landroid_content_Context_ is null)
				cb_createDeviceInfoList_Landroid_content_Context_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_I) n_CreateDeviceInfoList_Landroid_content_Context_);
			return cb_createDeviceInfoList_Landroid_content_Context_;
		}

		static int n_CreateDeviceInfoList_Landroid_content_Context_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// parentContext is wrapped without taking over Java's reference; a null context
			// reaches the override as null.
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return __this.CreateDeviceInfoList (parentContext);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='createDeviceInfoList' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[global::Android.Runtime.Register ("createDeviceInfoList", "(Landroid/content/Context;)I", "GetCreateDeviceInfoList_Landroid_content_Context_Handler")]
		public virtual unsafe int CreateDeviceInfoList (global::Android.Content.Context? parentContext)
		{
			const string __id = "createDeviceInfoList.(Landroid/content/Context;)I";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// No null check is made: a null parentContext reaches Java as a null reference,
				// and the Java method decides the result or exception.
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				return _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
			} finally {
				// Keeps the context wrapper alive across the call, for the same reason as in
				// AddUsbDevice.
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_getDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_;
#pragma warning disable 0169
		static Delegate GetGetDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_Handler ()
		{
			if (cb_getDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_ is null)
				cb_getDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPIL_I) n_GetDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_);
			return cb_getDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_;
		}

		static int n_GetDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_ (IntPtr jnienv, IntPtr native__this, int numDevs, IntPtr native_deviceList)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// GetArray builds a managed array of node wrappers over the elements of Java's array,
			// leaving the array reference with Java.
			var deviceList = (global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode[]?) global::Android.Runtime.JNIEnv.GetArray (native_deviceList, global::Android.Runtime.JniHandleOwnership.DoNotTransfer, typeof (global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode));
			// The ! only silences the nullability warning: if Java passes null, the override
			// receives null.
			int __ret = __this.GetDeviceInfoList (numDevs, deviceList!);
			if (deviceList != null) {
				// Writes the managed elements back into the Java array, so nodes the override
				// stores in deviceList reach the Java caller. Skipping this would leave those
				// changes on the managed side only.
				global::Android.Runtime.JNIEnv.CopyArray (deviceList, native_deviceList);
			}
			return __ret;
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getDeviceInfoList' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='com.calvolor.j2xx.D2xxManager.FtDeviceInfoListNode[]']]"
		[global::Android.Runtime.Register ("getDeviceInfoList", "(I[Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;)I", "GetGetDeviceInfoList_IarrayLcom_calvolor_j2xx_D2xxManager_FtDeviceInfoListNode_Handler")]
		public virtual unsafe int GetDeviceInfoList (int numDevs, global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode[] deviceList)
		{
			const string __id = "getDeviceInfoList.(I[Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;)I";
			// NewArray makes a Java array holding deviceList's elements before the call. That
			// array, not deviceList itself, is what Java works on.
			IntPtr native_deviceList = global::Android.Runtime.JNIEnv.NewArray (deviceList);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				// numDevs is passed as given, with no check against deviceList.Length, so the
				// caller must keep the two consistent; for example, numDevs 3 with a 3-slot array.
				__args [0] = new JniArgumentValue (numDevs);
				__args [1] = new JniArgumentValue (native_deviceList);
				var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, __args);
				return __rm;
			} finally {
				if (deviceList != null) {
					// After Java returns, CopyArray copies the Java elements back into deviceList,
					// so slots Java filled appear as node wrappers in the caller's array. For
					// example, if Java sets slots 0 and 1 of a 3-slot array, deviceList[0] and
					// deviceList[1] then wrap those nodes.
					global::Android.Runtime.JNIEnv.CopyArray (native_deviceList, deviceList);
					// The temporary Java array is deleted only after the copy-back, since the copy
					// reads from it. A null deviceList never got one, so both steps are skipped.
					global::Android.Runtime.JNIEnv.DeleteLocalRef (native_deviceList);
				}
				// Keeps deviceList reachable until the copy-back has finished.
				global::System.GC.KeepAlive (deviceList);
			}
		}

		static Delegate? cb_getDeviceInfoListDetail_I;
#pragma warning disable 0169
		static Delegate GetGetDeviceInfoListDetail_IHandler ()
		{
			if (cb_getDeviceInfoListDetail_I is null)
				cb_getDeviceInfoListDetail_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_GetDeviceInfoListDetail_I);
			return cb_getDeviceInfoListDetail_I;
		}

		static IntPtr n_GetDeviceInfoListDetail_I (IntPtr jnienv, IntPtr native__this, int index)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// ToLocalJniHandle gives Java a new local reference to the override's node, or a null
			// one when the result is null.
			return JNIEnv.ToLocalJniHandle (__this.GetDeviceInfoListDetail (index));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getDeviceInfoListDetail' and count(parameter)=1 and parameter[1][@type='int']]"
		[global::Android.Runtime.Register ("getDeviceInfoListDetail", "(I)Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;", "GetGetDeviceInfoListDetail_IHandler")]
		public virtual unsafe global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode GetDeviceInfoListDetail (int index)
		{
			// (I)Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode; takes an int index and
			// returns one node object.
			const string __id = "getDeviceInfoListDetail.(I)Lcom/calvolor/j2xx/D2xxManager$FtDeviceInfoListNode;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// index is passed unchecked; its valid range is whatever the Java method accepts.
				__args [0] = new JniArgumentValue (index);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// TransferLocalRef hands the returned local reference to the node wrapper, which
				// releases it later. The ! is only a nullability hint, so a null from Java still
				// comes back as null.
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.FtDeviceInfoListNode> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getInstance' and count(parameter)=1 and parameter[1][@type='android.content.Context']]"
		[global::Android.Runtime.Register ("getInstance", "(Landroid/content/Context;)Lcom/calvolor/j2xx/D2xxManager;", "")]
		public static unsafe global::Com.Calvolor.J2xx.D2xxManager? GetInstance (global::Android.Content.Context? parentContext)
		{
			const string __id = "getInstance.(Landroid/content/Context;)Lcom/calvolor/j2xx/D2xxManager;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				// A static Java factory, so there is no virtual dispatch and no handler.
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				// Java's result is wrapped, or null when Java returns null, as the nullable return
				// type allows.
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			} finally {
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_getVIDPID;
#pragma warning disable 0169
		static Delegate GetGetVIDPIDHandler ()
		{
			if (cb_getVIDPID is null)
				cb_getVIDPID = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetVIDPID);
			return cb_getVIDPID;
		}

		static IntPtr n_GetVIDPID (IntPtr jnienv, IntPtr native__this)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// NewArray builds a Java int[][] from the override's jagged array for Java to receive.
			return global::Android.Runtime.JNIEnv.NewArray (__this.GetVIDPID ());
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='getVIDPID' and count(parameter)=0]"
		[global::Android.Runtime.Register ("getVIDPID", "()[[I", "GetGetVIDPIDHandler")]
		public virtual unsafe int[][] GetVIDPID ()
		{
			const string __id = "getVIDPID.()[[I";
			try {
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
				// GetArray with element type int[] turns the Java int[][] into a C# jagged
				// int[][], one inner array per outer element, and TransferLocalRef releases the
				// returned reference. The ! does not stop a null result.
				return (int[][]?) global::Android.Runtime.JNIEnv.GetArray (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef, typeof (int[]))!;
			} finally {
			}
		}

		static Delegate? cb_isFtDevice_Landroid_hardware_usb_UsbDevice_;
#pragma warning disable 0169
		static Delegate GetIsFtDevice_Landroid_hardware_usb_UsbDevice_Handler ()
		{
			if (cb_isFtDevice_Landroid_hardware_usb_UsbDevice_ is null)
				cb_isFtDevice_Landroid_hardware_usb_UsbDevice_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_Z) n_IsFtDevice_Landroid_hardware_usb_UsbDevice_);
			return cb_isFtDevice_Landroid_hardware_usb_UsbDevice_;
		}

		static bool n_IsFtDevice_Landroid_hardware_usb_UsbDevice_ (IntPtr jnienv, IntPtr native__this, IntPtr native_dev)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// dev is wrapped without taking over the reference; the override decides the bool sent
			// back to Java.
			var dev = global::Java.Lang.Object.GetObject<global::Android.Hardware.Usb.UsbDevice> (native_dev, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return __this.IsFtDevice (dev);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='isFtDevice' and count(parameter)=1 and parameter[1][@type='android.hardware.usb.UsbDevice']]"
		[global::Android.Runtime.Register ("isFtDevice", "(Landroid/hardware/usb/UsbDevice;)Z", "GetIsFtDevice_Landroid_hardware_usb_UsbDevice_Handler")]
		public virtual unsafe bool IsFtDevice (global::Android.Hardware.Usb.UsbDevice? dev)
		{
			const string __id = "isFtDevice.(Landroid/hardware/usb/UsbDevice;)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue ((object?) dev == null ? IntPtr.Zero : ((global::Java.Lang.Object) dev).Handle);
				// Java's bool for dev is returned unchanged; a null dev reaches Java as a null
				// reference.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
				global::System.GC.KeepAlive (dev);
			}
		}

		static Delegate? cb_openByDescription_Landroid_content_Context_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOpenByDescription_Landroid_content_Context_Ljava_lang_String_Handler ()
		{
			if (cb_openByDescription_Landroid_content_Context_Ljava_lang_String_ is null)
				cb_openByDescription_Landroid_content_Context_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_OpenByDescription_Landroid_content_Context_Ljava_lang_String_);
			return cb_openByDescription_Landroid_content_Context_Ljava_lang_String_;
		}

		static IntPtr n_OpenByDescription_Landroid_content_Context_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_description)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// GetString converts the Java description without releasing Java's reference to it; a
			// null Java string becomes null.
			var description = global::Android.Runtime.JNIEnv.GetString (native_description, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// The override's FT_Device goes back to Java as a new local reference, or a null one.
			return JNIEnv.ToLocalJniHandle (__this.OpenByDescription (parentContext, description));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByDescription' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("openByDescription", "(Landroid/content/Context;Ljava/lang/String;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByDescription_Landroid_content_Context_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByDescription (global::Android.Content.Context? parentContext, string? description)
		{
			// The signature takes a Context and a String and returns an FT_Device object.
			const string __id = "openByDescription.(Landroid/content/Context;Ljava/lang/String;)Lcom/calvolor/j2xx/FT_Device;";
			// NewString makes a local Java string from description before the try, so the finally
			// block runs only once there is a reference to delete.
			IntPtr native_description = global::Android.Runtime.JNIEnv.NewString (description);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (native_description);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The FT_Device wrapper takes over the returned local reference. The ! is only a
				// nullability hint, so a null result from Java comes back as null.
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Deletes the temporary Java string whether the call returned or threw; Java has
				// finished with it by then.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_description);
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_openByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning disable 0169
		static Delegate GetOpenByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
		{
			if (cb_openByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ is null)
				cb_openByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_OpenByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_);
			return cb_openByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
		}

		static IntPtr n_OpenByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_description, IntPtr native__params)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var description = global::Android.Runtime.JNIEnv.GetString (native_description, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// @params is wrapped like the other arguments and may be null; the override receives
			// it as it comes.
			var @params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByDescription (parentContext, description, @params));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByDescription' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='com.calvolor.j2xx.D2xxManager.DriverParameters']]"
		[global::Android.Runtime.Register ("openByDescription", "(Landroid/content/Context;Ljava/lang/String;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByDescription_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByDescription (global::Android.Content.Context? parentContext, string? description, global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
		{
			const string __id = "openByDescription.(Landroid/content/Context;Ljava/lang/String;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;";
			IntPtr native_description = global::Android.Runtime.JNIEnv.NewString (description);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (native_description);
				// A null @params goes to Java as a null reference, and how Java treats that is up
				// to the Java method.
				__args [2] = new JniArgumentValue ((object?) @params == null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_description);
				global::System.GC.KeepAlive (parentContext);
				// All three managed objects stay reachable until the call has returned, after the
				// description's local reference is released.
				global::System.GC.KeepAlive (@params);
			}
		}

		static Delegate? cb_openByIndex_Landroid_content_Context_I;
#pragma warning disable 0169
		static Delegate GetOpenByIndex_Landroid_content_Context_IHandler ()
		{
			if (cb_openByIndex_Landroid_content_Context_I is null)
				cb_openByIndex_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_L) n_OpenByIndex_Landroid_content_Context_I);
			return cb_openByIndex_Landroid_content_Context_I;
		}

		static IntPtr n_OpenByIndex_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, int index)
		{
			// index arrives as a plain Java int and is passed on unchanged.
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByIndex (parentContext, index));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByIndex' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("openByIndex", "(Landroid/content/Context;I)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByIndex_Landroid_content_Context_IHandler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByIndex (global::Android.Content.Context? parentContext, int index)
		{
			const string __id = "openByIndex.(Landroid/content/Context;I)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				// index is passed as given, with no range check on the managed side.
				__args [1] = new JniArgumentValue (index);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Only parentContext needs keeping alive, because index is a value, not a
				// reference.
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_openByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning disable 0169
		static Delegate GetOpenByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
		{
			if (cb_openByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ is null)
				cb_openByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_L) n_OpenByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_);
			return cb_openByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_;
		}

		static IntPtr n_OpenByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, int index, IntPtr native__params)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var @params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByIndex (parentContext, index, @params));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByIndex' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int'] and parameter[3][@type='com.calvolor.j2xx.D2xxManager.DriverParameters']]"
		[global::Android.Runtime.Register ("openByIndex", "(Landroid/content/Context;ILcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByIndex_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByIndex (global::Android.Content.Context? parentContext, int index, global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
		{
			const string __id = "openByIndex.(Landroid/content/Context;ILcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (index);
				// This overload differs from the two-argument one only by the third argument; a
				// null @params becomes a null reference.
				__args [2] = new JniArgumentValue ((object?) @params == null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::System.GC.KeepAlive (parentContext);
				// Both reference arguments are kept alive until Java returns.
				global::System.GC.KeepAlive (@params);
			}
		}

		static Delegate? cb_openByLocation_Landroid_content_Context_I;
#pragma warning disable 0169
		static Delegate GetOpenByLocation_Landroid_content_Context_IHandler ()
		{
			if (cb_openByLocation_Landroid_content_Context_I is null)
				cb_openByLocation_Landroid_content_Context_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLI_L) n_OpenByLocation_Landroid_content_Context_I);
			return cb_openByLocation_Landroid_content_Context_I;
		}

		static IntPtr n_OpenByLocation_Landroid_content_Context_I (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, int location)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// location is passed to the override exactly as Java sent it.
			return JNIEnv.ToLocalJniHandle (__this.OpenByLocation (parentContext, location));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByLocation' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("openByLocation", "(Landroid/content/Context;I)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByLocation_Landroid_content_Context_IHandler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByLocation (global::Android.Content.Context? parentContext, int location)
		{
			const string __id = "openByLocation.(Landroid/content/Context;I)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				// location travels as a Java int, the same type as the Location field of
				// FtDeviceInfoListNode, so a value read from a node can be passed straight in.
				__args [1] = new JniArgumentValue (location);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_openByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning disable 0169
		static Delegate GetOpenByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
		{
			if (cb_openByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ is null)
				cb_openByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLIL_L) n_OpenByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_);
			return cb_openByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_;
		}

		static IntPtr n_OpenByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, int location, IntPtr native__params)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var @params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByLocation (parentContext, location, @params));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByLocation' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='int'] and parameter[3][@type='com.calvolor.j2xx.D2xxManager.DriverParameters']]"
		[global::Android.Runtime.Register ("openByLocation", "(Landroid/content/Context;ILcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByLocation_Landroid_content_Context_ILcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByLocation (global::Android.Content.Context? parentContext, int location, global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
		{
			const string __id = "openByLocation.(Landroid/content/Context;ILcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (location);
				// A null @params is sent as a null reference, like the other reference arguments.
				__args [2] = new JniArgumentValue ((object?) @params == null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::System.GC.KeepAlive (parentContext);
				global::System.GC.KeepAlive (@params);
			}
		}

		static Delegate? cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_;
#pragma warning disable 0169
		static Delegate GetOpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Handler ()
		{
			if (cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_ is null)
				cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_OpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_);
			return cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_;
		}

		static IntPtr n_OpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_serialNumber)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// GetString with DoNotTransfer converts serialNumber without releasing Java's
			// reference to it.
			var serialNumber = global::Android.Runtime.JNIEnv.GetString (native_serialNumber, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenBySerialNumber (parentContext, serialNumber));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openBySerialNumber' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String']]"
		[global::Android.Runtime.Register ("openBySerialNumber", "(Landroid/content/Context;Ljava/lang/String;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenBySerialNumber (global::Android.Content.Context? parentContext, string? serialNumber)
		{
			const string __id = "openBySerialNumber.(Landroid/content/Context;Ljava/lang/String;)Lcom/calvolor/j2xx/FT_Device;";
			// The serial number becomes a local Java string before the try; the finally block
			// deletes it after the call, returned or thrown.
			IntPtr native_serialNumber = global::Android.Runtime.JNIEnv.NewString (serialNumber);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (native_serialNumber);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The returned FT_Device wrapper owns the result's local reference from here on.
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_serialNumber);
				global::System.GC.KeepAlive (parentContext);
			}
		}

		static Delegate? cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning disable 0169
		static Delegate GetOpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
		{
			if (cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ is null)
				cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_OpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_);
			return cb_openBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
		}

		static IntPtr n_OpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_serialNumber, IntPtr native__params)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var serialNumber = global::Android.Runtime.JNIEnv.GetString (native_serialNumber, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var @params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenBySerialNumber (parentContext, serialNumber, @params));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openBySerialNumber' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='java.lang.String'] and parameter[3][@type='com.calvolor.j2xx.D2xxManager.DriverParameters']]"
		[global::Android.Runtime.Register ("openBySerialNumber", "(Landroid/content/Context;Ljava/lang/String;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenBySerialNumber_Landroid_content_Context_Ljava_lang_String_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenBySerialNumber (global::Android.Content.Context? parentContext, string? serialNumber, global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
		{
			const string __id = "openBySerialNumber.(Landroid/content/Context;Ljava/lang/String;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;";
			IntPtr native_serialNumber = global::Android.Runtime.JNIEnv.NewString (serialNumber);
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				__args [1] = new JniArgumentValue (native_serialNumber);
				// The third slot carries @params, or a null reference when it is null.
				__args [2] = new JniArgumentValue ((object?) @params == null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				// Only the string needs deleting; the other arguments reuse their wrappers'
				// handles and are just kept alive.
				global::Android.Runtime.JNIEnv.DeleteLocalRef (native_serialNumber);
				global::System.GC.KeepAlive (parentContext);
				global::System.GC.KeepAlive (@params);
			}
		}

		static Delegate? cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_;
#pragma warning disable 0169
		static Delegate GetOpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Handler ()
		{
			if (cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_ is null)
				cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLL_L) n_OpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_);
			return cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_;
		}

		static IntPtr n_OpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_dev)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			// dev is the UsbDevice Java passed in; GetObject reuses or makes its managed wrapper
			// without taking over the reference.
			var dev = global::Java.Lang.Object.GetObject<global::Android.Hardware.Usb.UsbDevice> (native_dev, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByUsbDevice (parentContext, dev));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByUsbDevice' and count(parameter)=2 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.hardware.usb.UsbDevice']]"
		[global::Android.Runtime.Register ("openByUsbDevice", "(Landroid/content/Context;Landroid/hardware/usb/UsbDevice;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByUsbDevice (global::Android.Content.Context? parentContext, global::Android.Hardware.Usb.UsbDevice? dev)
		{
			const string __id = "openByUsbDevice.(Landroid/content/Context;Landroid/hardware/usb/UsbDevice;)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				// Both references go to Java as they are, with null becoming a null reference. No
				// managed check ties dev to parentContext.
				__args [1] = new JniArgumentValue ((object?) dev == null ? IntPtr.Zero : ((global::Java.Lang.Object) dev).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::System.GC.KeepAlive (parentContext);
				// parentContext and dev stay reachable until Java returns.
				global::System.GC.KeepAlive (dev);
			}
		}

		static Delegate? cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
#pragma warning disable 0169
		static Delegate GetOpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler ()
		{
			if (cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ is null)
				cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPLLL_L) n_OpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_);
			return cb_openByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_;
		}

		static IntPtr n_OpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_ (IntPtr jnienv, IntPtr native__this, IntPtr native_parentContext, IntPtr native_dev, IntPtr native__params)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			var parentContext = global::Java.Lang.Object.GetObject<global::Android.Content.Context> (native_parentContext, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var dev = global::Java.Lang.Object.GetObject<global::Android.Hardware.Usb.UsbDevice> (native_dev, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			var @params = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager.DriverParameters> (native__params, global::Android.Runtime.JniHandleOwnership.DoNotTransfer);
			return JNIEnv.ToLocalJniHandle (__this.OpenByUsbDevice (parentContext, dev, @params));
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='openByUsbDevice' and count(parameter)=3 and parameter[1][@type='android.content.Context'] and parameter[2][@type='android.hardware.usb.UsbDevice'] and parameter[3][@type='com.calvolor.j2xx.D2xxManager.DriverParameters']]"
		[global::Android.Runtime.Register ("openByUsbDevice", "(Landroid/content/Context;Landroid/hardware/usb/UsbDevice;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;", "GetOpenByUsbDevice_Landroid_content_Context_Landroid_hardware_usb_UsbDevice_Lcom_calvolor_j2xx_D2xxManager_DriverParameters_Handler")]
		public virtual unsafe global::Com.Calvolor.J2xx.FT_Device OpenByUsbDevice (global::Android.Content.Context? parentContext, global::Android.Hardware.Usb.UsbDevice? dev, global::Com.Calvolor.J2xx.D2xxManager.DriverParameters? @params)
		{
			const string __id = "openByUsbDevice.(Landroid/content/Context;Landroid/hardware/usb/UsbDevice;Lcom/calvolor/j2xx/D2xxManager$DriverParameters;)Lcom/calvolor/j2xx/FT_Device;";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [3];
				__args [0] = new JniArgumentValue ((object?) parentContext == null ? IntPtr.Zero : ((global::Java.Lang.Object) parentContext).Handle);
				// The UsbDevice handle goes in the middle slot, matching the order of the Java
				// signature; swapping slots would pass mismatched types to Java.
				__args [1] = new JniArgumentValue ((object?) dev == null ? IntPtr.Zero : ((global::Java.Lang.Object) dev).Handle);
				__args [2] = new JniArgumentValue ((object?) @params == null ? IntPtr.Zero : ((global::Java.Lang.Object) @params).Handle);
				var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
				// The FT_Device wrapper takes over the returned local reference; a null result
				// yields null despite the !.
				return global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.FT_Device> (__rm.Handle, global::Android.Runtime.JniHandleOwnership.TransferLocalRef)!;
			} finally {
				global::System.GC.KeepAlive (parentContext);
				global::System.GC.KeepAlive (dev);
				global::System.GC.KeepAlive (@params);
			}
		}

		static Delegate? cb_setRequestPermission_Z;
#pragma warning disable 0169
		static Delegate GetSetRequestPermission_ZHandler ()
		{
			if (cb_setRequestPermission_Z is null)
				cb_setRequestPermission_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetRequestPermission_Z);
			return cb_setRequestPermission_Z;
		}

		static void n_SetRequestPermission_Z (IntPtr jnienv, IntPtr native__this, bool bRequest)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// bRequest crosses as a JNI boolean. The override returns nothing, so Java receives no
			// result.
			__this.SetRequestPermission (bRequest);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='setRequestPermission' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setRequestPermission", "(Z)V", "GetSetRequestPermission_ZHandler")]
		public virtual unsafe void SetRequestPermission (bool bRequest)
		{
			const string __id = "setRequestPermission.(Z)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				__args [0] = new JniArgumentValue (bRequest);
				// InvokeVirtualVoidMethod returns nothing; a Java exception thrown by
				// setRequestPermission is raised in managed code instead.
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_setUsbRegisterBroadcast_Z;
#pragma warning disable 0169
		static Delegate GetSetUsbRegisterBroadcast_ZHandler ()
		{
			if (cb_setUsbRegisterBroadcast_Z is null)
				cb_setUsbRegisterBroadcast_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_V) n_SetUsbRegisterBroadcast_Z);
			return cb_setUsbRegisterBroadcast_Z;
		}

		static void n_SetUsbRegisterBroadcast_Z (IntPtr jnienv, IntPtr native__this, bool bRegister)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			__this.SetUsbRegisterBroadcast (bRegister);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='setUsbRegisterBroadcast' and count(parameter)=1 and parameter[1][@type='boolean']]"
		[global::Android.Runtime.Register ("setUsbRegisterBroadcast", "(Z)V", "GetSetUsbRegisterBroadcast_ZHandler")]
		public virtual unsafe void SetUsbRegisterBroadcast (bool bRegister)
		{
			const string __id = "setUsbRegisterBroadcast.(Z)V";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				// bRegister is passed as given, and nothing comes back from Java.
				__args [0] = new JniArgumentValue (bRegister);
				_members.InstanceMethods.InvokeVirtualVoidMethod (__id, this, __args);
			} finally {
			}
		}

		static Delegate? cb_setVIDPID_II;
#pragma warning disable 0169
		static Delegate GetSetVIDPID_IIHandler ()
		{
			if (cb_setVIDPID_II is null)
				cb_setVIDPID_II = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPII_Z) n_SetVIDPID_II);
			return cb_setVIDPID_II;
		}

		static bool n_SetVIDPID_II (IntPtr jnienv, IntPtr native__this, int vendorId, int productId)
		{
			var __this = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager> (jnienv, native__this, global::Android.Runtime.JniHandleOwnership.DoNotTransfer)!;
			// vendorId and productId arrive as Java ints in signature order; the override's bool
			// is returned to Java.
			return __this.SetVIDPID (vendorId, productId);
		}
#pragma warning restore 0169

		// Metadata.xml XPath method reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']/method[@name='setVIDPID' and count(parameter)=2 and parameter[1][@type='int'] and parameter[2][@type='int']]"
		[global::Android.Runtime.Register ("setVIDPID", "(II)Z", "GetSetVIDPID_IIHandler")]
		public virtual unsafe bool SetVIDPID (int vendorId, int productId)
		{
			// (II)Z takes two ints and returns a Java boolean.
			const string __id = "setVIDPID.(II)Z";
			try {
				JniArgumentValue* __args = stackalloc JniArgumentValue [2];
				__args [0] = new JniArgumentValue (vendorId);
				__args [1] = new JniArgumentValue (productId);
				// Both ids are passed as plain ints in this order, with no range check, and Java's
				// bool result is returned unchanged.
				return _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, __args);
			} finally {
			}
		}

	}
}
#pragma warning restore 1591
