/*
 * Declares the constants of the Java D2xxManager and adds GetD2xxManagerInstanceOverride, which
 * sets up that Java object's static and instance fields by raw JNI. It reuses the object in the
 * static mInstance or creates one, stores it, and gives it a new UsbPlugReceiver. Whenever the
 * given context differs from the stored mContext, it stores the context, a permission
 * PendingIntent and an IntentFilter, and registers the Java mUsbDevicePermissions receiver. Only
 * on first creation does it then store the UsbManager, a fresh mCalvolorDevices list and the plug
 * receiver registration.
 */
#pragma warning disable 1591

namespace Com.Calvolor.J2xx
{
	// Metadata.xml XPath class reference: path="/api/package[@name='com.calvolor.j2xx']/class[@name='D2xxManager']"
	[global::Android.Runtime.Register ("com/calvolor/j2xx/D2xxManager", DoNotGenerateAcw=true)]
	public partial class D2xxManager : global::Java.Lang.Object {
		
		/// <summary>
		/// Used as the action of both the permission PendingIntent and its IntentFilter, so the two
		/// match.
		/// </summary>
		[global::Android.Runtime.Register ("ACTION_USB_PERMISSION")]
		protected const string ActionUsbPermission = (string) "com.calvolor.j2xx";
		[global::Android.Runtime.Register ("CALVOLOR_BREAK_OFF")]
		public const int CalvolorBreakOff = (int) 0;

		/// <summary>
		/// 16384 is 1 &lt;&lt; 14, a single bit, against CalvolorBreakOff's 0.
		/// </summary>
		[global::Android.Runtime.Register ("CALVOLOR_BREAK_ON")]
		public const int CalvolorBreakOn = (int) 16384;

		[global::Android.Runtime.Register ("FT_BI")]
		public const sbyte FtBi = (sbyte) 16;

		/// <summary>
		/// The bit-mode values 0, 1, 2, 4, 8, 16, 32 and 64 each set at most one bit.
		/// </summary>
		[global::Android.Runtime.Register ("FT_BITMODE_ASYNC_BITBANG")]
		public const sbyte FtBitmodeAsyncBitbang = (sbyte) 1;

		[global::Android.Runtime.Register ("FT_BITMODE_CBUS_BITBANG")]
		public const sbyte FtBitmodeCbusBitbang = (sbyte) 32;

		[global::Android.Runtime.Register ("FT_BITMODE_FAST_SERIAL")]
		public const sbyte FtBitmodeFastSerial = (sbyte) 16;

		[global::Android.Runtime.Register ("FT_BITMODE_MCU_HOST")]
		public const sbyte FtBitmodeMcuHost = (sbyte) 8;

		[global::Android.Runtime.Register ("FT_BITMODE_MPSSE")]
		public const sbyte FtBitmodeMpsse = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_BITMODE_RESET")]
		public const sbyte FtBitmodeReset = (sbyte) 0;

		[global::Android.Runtime.Register ("FT_BITMODE_SYNC_BITBANG")]
		public const sbyte FtBitmodeSyncBitbang = (sbyte) 4;

		[global::Android.Runtime.Register ("FT_BITMODE_SYNC_FIFO")]
		public const sbyte FtBitmodeSyncFifo = (sbyte) 64;

		[global::Android.Runtime.Register ("FT_CTS")]
		public const sbyte FtCts = (sbyte) 16;

		[global::Android.Runtime.Register ("FT_DATA_BITS_7")]
		public const sbyte FtDataBits7 = (sbyte) 7;

		[global::Android.Runtime.Register ("FT_DATA_BITS_8")]
		public const sbyte FtDataBits8 = (sbyte) 8;

		/// <summary>
		/// unchecked is needed because 0x80 lies outside sbyte; as a signed byte, bit 7 alone reads
		/// -128.
		/// </summary>
		[global::Android.Runtime.Register ("FT_DCD")]
		public const sbyte FtDcd = unchecked ((sbyte) -128);

		[global::Android.Runtime.Register ("FT_DEVICE_2232")]
		public const int FtDevice2232 = (int) 4;

		[global::Android.Runtime.Register ("FT_DEVICE_2232H")]
		public const int FtDevice2232h = (int) 6;

		[global::Android.Runtime.Register ("FT_DEVICE_2232HPQ")]
		public const int FtDevice2232hpq = (int) 15;

		[global::Android.Runtime.Register ("FT_DEVICE_2233HPQ")]
		public const int FtDevice2233hpq = (int) 13;

		[global::Android.Runtime.Register ("FT_DEVICE_232B")]
		public const int FtDevice232b = (int) 0;

		[global::Android.Runtime.Register ("FT_DEVICE_232H")]
		public const int FtDevice232h = (int) 8;

		[global::Android.Runtime.Register ("FT_DEVICE_232HPQ")]
		public const int FtDevice232hpq = (int) 18;

		[global::Android.Runtime.Register ("FT_DEVICE_232R")]
		public const int FtDevice232r = (int) 5;

		[global::Android.Runtime.Register ("FT_DEVICE_233HPQ")]
		public const int FtDevice233hpq = (int) 17;

		/// <summary>
		/// FtDevice232r and FtDevice245r share the value 5, so a type value of 5 cannot tell them
		/// apart.
		/// </summary>
		[global::Android.Runtime.Register ("FT_DEVICE_245R")]
		public const int FtDevice245r = (int) 5;

		[global::Android.Runtime.Register ("FT_DEVICE_4222_0")]
		public const int FtDevice42220 = (int) 10;

		[global::Android.Runtime.Register ("FT_DEVICE_4222_1_2")]
		public const int FtDevice422212 = (int) 11;

		[global::Android.Runtime.Register ("FT_DEVICE_4222_3")]
		public const int FtDevice42223 = (int) 12;

		[global::Android.Runtime.Register ("FT_DEVICE_4232H")]
		public const int FtDevice4232h = (int) 7;

		[global::Android.Runtime.Register ("FT_DEVICE_4232HPQ")]
		public const int FtDevice4232hpq = (int) 16;

		[global::Android.Runtime.Register ("FT_DEVICE_4233HPQ")]
		public const int FtDevice4233hpq = (int) 14;

		[global::Android.Runtime.Register ("FT_DEVICE_8U232AM")]
		public const int FtDevice8u232am = (int) 1;

		[global::Android.Runtime.Register ("FT_DEVICE_UNKNOWN")]
		public const int FtDeviceUnknown = (int) 3;

		[global::Android.Runtime.Register ("FT_DEVICE_X_SERIES")]
		public const int FtDeviceXSeries = (int) 9;

		[global::Android.Runtime.Register ("FT_DSR")]
		public const sbyte FtDsr = (sbyte) 32;

		[global::Android.Runtime.Register ("FT_EVENT_LINE_STATUS")]
		public const sbyte FtEventLineStatus = (sbyte) 4;

		[global::Android.Runtime.Register ("FT_EVENT_MODEM_STATUS")]
		public const sbyte FtEventModemStatus = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_EVENT_REMOVED")]
		public const sbyte FtEventRemoved = (sbyte) 8;

		[global::Android.Runtime.Register ("FT_EVENT_RXCHAR")]
		public const sbyte FtEventRxchar = (sbyte) 1;

		[global::Android.Runtime.Register ("FT_FE")]
		public const sbyte FtFe = (sbyte) 8;

		[global::Android.Runtime.Register ("FT_FLAGS_HI_SPEED")]
		public const sbyte FtFlagsHiSpeed = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_FLAGS_OPENED")]
		public const sbyte FtFlagsOpened = (sbyte) 1;

		/// <summary>
		/// The flow values 256, 512 and 1024 are bits 8, 9 and 10 and are typed short, unlike the
		/// sbyte groups.
		/// </summary>
		[global::Android.Runtime.Register ("FT_FLOW_DTR_DSR")]
		public const short FtFlowDtrDsr = (short) 512;

		[global::Android.Runtime.Register ("FT_FLOW_NONE")]
		public const short FtFlowNone = (short) 0;

		[global::Android.Runtime.Register ("FT_FLOW_RTS_CTS")]
		public const short FtFlowRtsCts = (short) 256;

		[global::Android.Runtime.Register ("FT_FLOW_XON_XOFF")]
		public const short FtFlowXonXoff = (short) 1024;

		[global::Android.Runtime.Register ("FT_OE")]
		public const sbyte FtOe = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_PARITY_EVEN")]
		public const sbyte FtParityEven = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_PARITY_MARK")]
		public const sbyte FtParityMark = (sbyte) 3;

		[global::Android.Runtime.Register ("FT_PARITY_NONE")]
		public const sbyte FtParityNone = (sbyte) 0;

		[global::Android.Runtime.Register ("FT_PARITY_ODD")]
		public const sbyte FtParityOdd = (sbyte) 1;

		[global::Android.Runtime.Register ("FT_PARITY_SPACE")]
		public const sbyte FtParitySpace = (sbyte) 4;

		[global::Android.Runtime.Register ("FT_PE")]
		public const sbyte FtPe = (sbyte) 4;

		[global::Android.Runtime.Register ("FT_PURGE_RX")]
		public const sbyte FtPurgeRx = (sbyte) 1;

		[global::Android.Runtime.Register ("FT_PURGE_TX")]
		public const sbyte FtPurgeTx = (sbyte) 2;

		[global::Android.Runtime.Register ("FT_RI")]
		public const sbyte FtRi = (sbyte) 64;

		[global::Android.Runtime.Register ("FT_STOP_BITS_1")]
		public const sbyte FtStopBits1 = (sbyte) 0;

		[global::Android.Runtime.Register ("FT_STOP_BITS_2")]
		public const sbyte FtStopBits2 = (sbyte) 2;

		/// <summary>
		/// Returns null for a null context. Otherwise it returns the Java mInstance object,
		/// creating it and filling its fields on first use, and redoes the permission setup
		/// whenever the context changes. It throws D2xxException if the context yields no
		/// UsbManager.
		/// </summary>
		public static D2xxManager GetD2xxManagerInstanceOverride(global::Android.Content.Context context)
		{
			global::Com.Calvolor.J2xx.D2xxManager d2xxManager = null;
			bool mInstanceUpdated = false;
			if(context == null)
			{
				return d2xxManager;
			}
			global::System.IntPtr class_mInstance = global::Android.Runtime.JNIEnv.FindClass ("com/calvolor/j2xx/D2xxManager");
			global::System.IntPtr id_mInstance = global::Android.Runtime.JNIEnv.GetStaticFieldID (class_mInstance, "mInstance", "Lcom/calvolor/j2xx/D2xxManager;");
			// TransferLocalRef hands the static field's local reference to the wrapper; a null
			// field gives null and starts the creation branch.
			d2xxManager = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager>(global::Android.Runtime.JNIEnv.GetStaticObjectField(class_mInstance, id_mInstance), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
			if(d2xxManager == null)
			{
				mInstanceUpdated = true;
				global::System.IntPtr instance = global::Android.Runtime.JNIEnv.CreateInstance("com/calvolor/j2xx/D2xxManager", "()V", new global::Android.Runtime.JValue[0]);
				// From here class_mInstance is a global reference to the new object's class, and
				// the later field lookups in this call use it.
				class_mInstance = global::Android.Runtime.JNIEnv.NewGlobalRef (global::Android.Runtime.JNIEnv.GetObjectClass (instance));
				d2xxManager = global::Java.Lang.Object.GetObject<global::Com.Calvolor.J2xx.D2xxManager>(instance, global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				// The new object is stored in mInstance right away, so a later call finds it and
				// takes the reuse path.
				global::Android.Runtime.JNIEnv.SetStaticField (class_mInstance, id_mInstance, d2xxManager.Handle);
				global::Com.Calvolor.J2xx.D2xxManager.UsbPlugReceiver mUsbPlugEvents = new UsbPlugReceiver();

				global::System.IntPtr fieldId_mUsbPlugEvents = global::Android.Runtime.JNIEnv.GetFieldID (class_mInstance, "mUsbPlugEvents", "Landroid/content/BroadcastReceiver;");
				// Only the receiver's handle is stored in mUsbPlugEvents now. Registration waits
				// until the end, after mCalvolorDevices exists, since the receiver reads that list
				// on detach.
				global::Android.Runtime.JNIEnv.SetField (d2xxManager.Handle, fieldId_mUsbPlugEvents, mUsbPlugEvents.Handle);
			}
			global::System.IntPtr id_mContext = global::Android.Runtime.JNIEnv.GetStaticFieldID (class_mInstance, "mContext", "Landroid/content/Context;");

			// Compares the stored context's wrapper with the given one by reference; on a match,
			// the permission setup is skipped.
			if(global::Java.Lang.Object.GetObject<global::Android.Content.Context>(global::Android.Runtime.JNIEnv.GetStaticObjectField(class_mInstance, id_mContext), global::Android.Runtime.JniHandleOwnership.TransferLocalRef) != context)
			{
				global::Android.Runtime.JNIEnv.SetStaticField (class_mInstance, id_mContext, context.Handle);
				_ = global::Java.Lang.Object.GetObject<global::Android.Content.Context>(global::Android.Runtime.JNIEnv.GetStaticObjectField(class_mInstance, id_mContext), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				// Request code 0 with UpdateCurrent reuses one permission PendingIntent per
				// action. Mutable lets the system add the device and granted extras, and targets
				// from Android 12 on reject PendingIntents with neither mutability flag.
				global::Android.App.PendingIntent pendingIntent = global::Android.App.PendingIntent.GetBroadcast(context, 0, new global::Android.Content.Intent(ActionUsbPermission), global::Android.App.PendingIntentFlags.Mutable | global::Android.App.PendingIntentFlags.UpdateCurrent);
				global::System.IntPtr id_mPendingIntent = global::Android.Runtime.JNIEnv.GetStaticFieldID(class_mInstance, "mPendingIntent", "Landroid/app/PendingIntent;");
				global::Android.Runtime.JNIEnv.SetStaticField (class_mInstance, id_mPendingIntent, pendingIntent.Handle);

				global::Android.Content.IntentFilter intentFilter = new global::Android.Content.IntentFilter(ActionUsbPermission);
				global::System.IntPtr id_mPermissionFilter = global::Android.Runtime.JNIEnv.GetStaticFieldID(class_mInstance, "mPermissionFilter", "Landroid/content/IntentFilter;");
				global::Android.Runtime.JNIEnv.SetStaticField (class_mInstance, id_mPermissionFilter, intentFilter.Handle);
				
				global::System.IntPtr id_mUsbDevicePermissions = global::Android.Runtime.JNIEnv.GetStaticFieldID (class_mInstance, "mUsbDevicePermissions", "Landroid/content/BroadcastReceiver;");
				// mUsbDevicePermissions is read from the Java static field, not created here.
				global::Android.Content.BroadcastReceiver mUsbDevicePermissions = global::Java.Lang.Object.GetObject<global::Android.Content.BroadcastReceiver>(global::Android.Runtime.JNIEnv.GetStaticObjectField (class_mInstance, id_mUsbDevicePermissions), global::Android.Runtime.JniHandleOwnership.TransferLocalRef);
				context.ApplicationContext.RegisterReceiver(mUsbDevicePermissions, intentFilter, global::Android.Content.ActivityFlags.GrantWriteUriPermission);
			}

			// An existing instance returns here, so the UsbManager, device list and plug
			// registration are set up only on first creation.
			if(!mInstanceUpdated)
			{
				return d2xxManager;
			}
			// initialize variables
			global::Android.Hardware.Usb.UsbManager usbManager = (global::Android.Hardware.Usb.UsbManager) context.GetSystemService("usb");
			if(usbManager == null)
			{
				// mInstance and mContext are already written by this point, so the Java object
				// stays stored even when this throws.
				throw new global::Com.Calvolor.J2xx.D2xxManager.D2xxException("D2xx init failed: Can not find UsbManager!");
			}
			global::System.IntPtr id_mUsbManager = global::Android.Runtime.JNIEnv.GetStaticFieldID (class_mInstance, "mUsbManager", "Landroid/hardware/usb/UsbManager;");
			
			global::Android.Runtime.JNIEnv.SetStaticField (class_mInstance, id_mUsbManager, usbManager.Handle);

			// mCalvolorDevices
			global::System.IntPtr instanceHandle = global::Android.Runtime.JNIEnv.GetStaticObjectField(class_mInstance, id_mInstance);
			// A fresh empty ArrayList becomes mCalvolorDevices, so the device list always starts
			// empty after first creation.
			global::System.IntPtr deviceList = global::Android.Runtime.JNIEnv.CreateInstance("java/util/ArrayList", "()V", new global::Android.Runtime.JValue[0]);
			global::System.IntPtr fieldId_mCalvolorDevices = global::Android.Runtime.JNIEnv.GetFieldID(class_mInstance, "mCalvolorDevices", "Ljava/util/ArrayList;");
			global::Android.Runtime.JNIEnv.SetField (instanceHandle, fieldId_mCalvolorDevices, deviceList);
			
			// This filter registers the plug receiver on the application context for attach
			// and detach events.
			global::Android.Content.IntentFilter usbPlugFilter = new global::Android.Content.IntentFilter();
			usbPlugFilter.AddAction("android.hardware.usb.action.USB_DEVICE_ATTACHED");
			usbPlugFilter.AddAction("android.hardware.usb.action.USB_DEVICE_DETACHED");
			// Reads mUsbPlugEvents back from the Java object and registers it on the application
			// context with usbPlugFilter.
			context.ApplicationContext.RegisterReceiver(global::Java.Lang.Object.GetObject<global::Android.Content.BroadcastReceiver>(global::Android.Runtime.JNIEnv.GetObjectField(d2xxManager.Handle, global::Android.Runtime.JNIEnv.GetFieldID(class_mInstance, "mUsbPlugEvents", "Landroid/content/BroadcastReceiver;")), global::Android.Runtime.JniHandleOwnership.TransferLocalRef), usbPlugFilter);

			return d2xxManager;
		}
	}
}
#pragma warning restore 1591
