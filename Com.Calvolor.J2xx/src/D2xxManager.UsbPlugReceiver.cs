/*
 * Reacts to USB attach and detach broadcasts by updating, through raw JNI, the D2xxManager object
 * held in the Java static mInstance. On detach it asks Java findDevice for the FT_Device of the
 * broadcast UsbDevice, closes it, and removes it from the Java mCalvolorDevices list. On attach it
 * calls the Java addUsbDevice. If mInstance is unset, the broadcast is ignored.
 */
using System;
using System.Linq;
using Android.Content;
using Android.Hardware.Usb;
using Android.OS;
using Android.Runtime;
using Java.Interop;

namespace Com.Calvolor.J2xx;

public partial class D2xxManager
{
    #region Com.Calvolor.J2xx.D2xxManager+UsbPlugReceiver

    public class UsbPlugReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context? context, Intent? intent)
        {
	        string? action = intent.Action;

	        FT_Device? ftDevice = null;
	        if (new[] { UsbManager.ActionUsbDeviceDetached, UsbManager.ActionUsbDeviceAttached }.Contains(action))
	        {
				IntPtr class_mInstance = JNIEnv.FindClass ("com/calvolor/j2xx/D2xxManager");
				IntPtr id_mInstance = JNIEnv.GetStaticFieldID (class_mInstance, "mInstance", "Lcom/calvolor/j2xx/D2xxManager;");
				IntPtr mInstance = JNIEnv.GetStaticObjectField (class_mInstance, id_mInstance);
				if (mInstance == IntPtr.Zero) return;

				IntPtr id_mCalvolorDevices = JNIEnv.GetFieldID (class_mInstance, "mCalvolorDevices", "Ljava/util/ArrayList;");
				IntPtr value_mCalvolorDevices = JNIEnv.GetObjectField (mInstance, id_mCalvolorDevices);
				JniObjectReference jniObjectReference = new JniObjectReference(value_mCalvolorDevices, JniObjectReferenceType.Local);

				// Tiramisu and later use the typed GetParcelableExtra, and older versions the
				// untyped one. A missing or non-UsbDevice extra yields null, and then nothing is
				// done.
				UsbDevice? dev = Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu ? intent.GetParcelableExtra("device", global::Java.Lang.Class.FromType(typeof(UsbDevice))) as UsbDevice : intent.GetParcelableExtra("device") as UsbDevice;
				if(dev != null)
				{
					if(UsbManager.ActionUsbDeviceDetached.Equals(action))
					{
						IntPtr id_findDevice = JNIEnv.GetMethodID (class_mInstance, "findDevice", "(Landroid/hardware/usb/UsbDevice;)Lcom/calvolor/j2xx/FT_Device;");
						IntPtr value_dev = JNIEnv.CallObjectMethod( mInstance, id_findDevice, new JValue (dev.Handle) );
						ftDevice = global::Java.Lang.Object.GetObject<FT_Device> (value_dev, JniHandleOwnership.TransferLocalRef);
						if (ftDevice != null)
						{
							ftDevice.Close();

							IntPtr id_remove = JNIEnv.GetMethodID(JNIEnv.FindClass("java/util/AbstractCollection"), "remove", "(Ljava/lang/Object;)Z");

							// The removal runs while holding the list object's Java monitor,
							// entered and left on the same reference.
							JniEnvironment.Monitors.MonitorEnter(jniObjectReference);
							JNIEnv.CallBooleanMethod(value_mCalvolorDevices, id_remove, new JValue(ftDevice.Handle));
							JniEnvironment.Monitors.MonitorExit(jniObjectReference);
						}
					}
					else if(UsbManager.ActionUsbDeviceAttached.Equals(action))
					{
						IntPtr id_addUsbDevice = JNIEnv.GetMethodID (class_mInstance, "addUsbDevice", "(Landroid/hardware/usb/UsbDevice;)I");
						// The int returned by addUsbDevice is ignored.
						JNIEnv.CallIntMethod(mInstance, id_addUsbDevice, new JValue(dev.Handle) );
					}
				}
	        }
        }
    } //UsbPlugReceiver
    
    #endregion
}
