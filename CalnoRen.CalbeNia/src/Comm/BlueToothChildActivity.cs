/*
 * Lets a parent activity pick a Bluetooth device and hand it to subscribers. OnCreate caches the
 * system adapter. The scan menu item calls ShowDeviceList, which starts BTDeviceListActivity with
 * request code 1. OnActivityResult then wraps the returned address as a BLEDevice or
 * BlueToothDevice and raises DeviceSelected. A result for request code 2 is treated as the answer
 * to an enable-Bluetooth request, and a toast is shown if it was refused.
 */
using System;
using System.Diagnostics;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using CalnoRen.Devices;
using CalnoRen.DeviceSelect;
using CalnoRen.CalbeNia.Utils;

namespace CalnoRen.CalbeNia.Comm
{
    public class BlueToothChildActivity : ChildActivity
    {

        public delegate void DeviceSelectedEvent(object sender, Device selectedDevice);
        /// <summary>
        /// Raised once for each successful pick from the device list; with no subscribers the
        /// selection is simply dropped.
        /// </summary>
        public event DeviceSelectedEvent DeviceSelected;

        /// <summary>
        /// Set by any cancelled result, whatever its request code; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool DeviceListWasCancelled = false;
        private bool ShowLinked = true;
        BluetoothAdapter btAdapter;
        public override void OnCreate(Bundle bundle)
        {
            //Get the BT Device

            BluetoothManager manager = (BluetoothManager)Android.App.Application.Context.GetSystemService("bluetooth");

            // Null on hardware without Bluetooth, in which case the toast below is the only
            // reaction; OnActivityResult later resolves addresses through this field.
            btAdapter = manager.Adapter;
            if (btAdapter == null)
            {
                // Device does not support BlueTooth http://developer.android.com/guide/topics/connectivity/bluetooth.html
                Toast.MakeText(ParentActivity, Resource.String.bt_Not_supported, ToastLength.Short).Show();
            }


        }


        public override void OnStart()
        {
        }



        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            // When DeviceListActivity returns with a device to connect
            if (resultCode == Result.Canceled)
            {
                // A cancel returns before the switch, so a cancelled enable request (code 2) shows
                // no toast.
                DeviceListWasCancelled = true;
                return;
            }

            switch (requestCode)
            {
                // Code 1 is the request code that ShowDeviceList passes to StartActivityForResult.
                case 1:
                    // When DeviceListActivity returns with a device to connect
                    if (resultCode == Result.Ok && data.Extras.GetString(BTDeviceListActivity.EXTRA_DEVICE_ADDRESS) != null)
                    {
                        string macAdress = data.Extras.GetString(BTDeviceListActivity.EXTRA_DEVICE_ADDRESS);
                        BluetoothDevice btDevice = btAdapter.GetRemoteDevice(macAdress);

                        Device selectedDevice;
                        // Only a device reporting the Le type becomes a BLEDevice; Classic, Dual
                        // and Unknown types all take the RFCOMM socket path of BlueToothDevice.
                        if(btDevice.Type   == BluetoothDeviceType.Le)
                        {
                            selectedDevice = new BLEDevice(btDevice);
                        }
                        else
                        {
                            selectedDevice = new BlueToothDevice(btDevice);
                        }

                        DeviceSelected?.Invoke(this, selectedDevice);
                    }
                    break;
                // Cancels never reach this case, because of the early return above; any other
                // non-Ok result shows the toast and does nothing else.
                case 2:
                    // When the request to enable Bluetooth returns
                    if (resultCode != Result.Ok)
                    {
                        // User did not enable Bluetooth or an error occured
                        Toast.MakeText(ParentActivity, Resource.String.bt_not_enabled_leaving, ToastLength.Short).Show();
                    }
                    break;
            }

        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater inflater = base.ParentActivity.MenuInflater;
            inflater.Inflate(Resource.Menu.bluetooth_option_menu, menu);
            return true;
        }

        /// <summary>
        /// The result is delivered to the given activity, and request code 1 routes it to the
        /// device branch of OnActivityResult.
        /// </summary>
        public void ShowDeviceList(Android.App.Activity context)
        {
            Intent serverIntent = new Intent(context, typeof(BTDeviceListActivity));
            context.StartActivityForResult(serverIntent, 1);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Handle item selection
            switch (item.ItemId)
            {
                case Resource.Id.scan:
                    // Launch the DeviceListActivity to see devices and do scan
                    ShowDeviceList(ParentActivity);
                    return true;

                default:
                    break;
            }
            // Returning false leaves every menu item other than scan to other handlers.
            return false;
        }
    }
}
