/*
 * Shows the Bluetooth devices already paired with the phone and, once the user starts a scan, the
 * unpaired devices found nearby, then hands the chosen device's address back to the caller.
 * OnCreate fills the paired list from BondedDevices and registers a DiscoveryReceiver for the
 * found and finished broadcasts. The scan button calls DoDiscovery, and the receiver appends each
 * unpaired device to the second list. Both lists share DeviceListClick, which stops the scan,
 * takes the address from the item text, sets the result and finishes. OnDestroy stops any scan and
 * unregisters the receiver that OnCreate registered.
 */
using System;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using CalnoRen.CalbeNia;

namespace CalnoRen.DeviceSelect
{
    /// <summary>
    /// Lists the paired Bluetooth devices and, after a scan, the devices found nearby. The device
    /// the user picks is returned to the caller (StartActivityForResult) as its MAC address in the
    /// extra EXTRA_DEVICE_ADDRESS with Result.Ok; leaving without a pick returns Result.Canceled.
    /// </summary>
    [Activity(Label = "Select device", Theme = "@style/BlueToothTheme")]
    public class BTDeviceListActivity : Activity
    {
        /// <summary>
        /// The caller reads the chosen address from the result Intent under this key.
        /// </summary>
        public const string EXTRA_DEVICE_ADDRESS = "device_address";

        private BluetoothAdapter btAdapter;
        private ArrayAdapter<string> pairedDevicesArrayAdapter;
        private ArrayAdapter<string> newDevicesArrayAdapter;
        /// <summary>
        /// Created and registered in OnCreate and unregistered in OnDestroy; it writes into
        /// newDevicesArrayAdapter through its activity reference.
        /// </summary>
        private DiscoveryReceiver receiver;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.device_list);

            // Backing out without a pick gives the caller Canceled.
            SetResult(Result.Canceled);

            var scanButton = FindViewById<Button>(Resource.Id.button_scan);
            // The button hides itself once pressed, so only one scan can be started from it.
            scanButton.Click += (sender, e) =>
            {
                DoDiscovery();
                ((View)sender).Visibility = ViewStates.Gone;
            };

            // Both lists hold items of the form name, newline, address, which is the form
            // DeviceListClick parses.
            pairedDevicesArrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.device_name);
            newDevicesArrayAdapter = new ArrayAdapter<string>(this, Resource.Layout.device_name);

            var pairedListView = FindViewById<ListView>(Resource.Id.paired_devices);
            pairedListView.Adapter = pairedDevicesArrayAdapter;
            // One handler serves both lists, because it reads the item through the adapter of
            // whichever list raised the click.
            pairedListView.ItemClick += DeviceListClick;

            var newDevicesListView = FindViewById<ListView>(Resource.Id.new_devices);
            newDevicesListView.Adapter = newDevicesArrayAdapter;
            newDevicesListView.ItemClick += DeviceListClick;

            receiver = new DiscoveryReceiver(this);
            var filter = new IntentFilter(BluetoothDevice.ActionFound);
            filter.AddAction(BluetoothAdapter.ActionDiscoveryFinished);
            RegisterReceiver(receiver, filter);

            btAdapter = BluetoothAdapter.DefaultAdapter;

            var pairedDevices = btAdapter.BondedDevices;
            // With no paired devices, a text item takes the place of the list entries.
            if (pairedDevices.Count > 0)
            {
                FindViewById<View>(Resource.Id.title_paired_devices).Visibility = ViewStates.Visible;
                foreach (var device in pairedDevices)
                {
                    pairedDevicesArrayAdapter.Add(device.Name + "\n" + device.Address);
                }
            }
            else
            {
                pairedDevicesArrayAdapter.Add(GetString(Resource.String.none_paired));
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // The scan is stopped and the receiver removed, so no broadcast reaches the activity
            // after it is destroyed.
            btAdapter?.CancelDiscovery();
            UnregisterReceiver(receiver);
        }

        /// <summary>
        /// Starts a scan; the devices found are added to the list of new devices.
        /// </summary>
        private void DoDiscovery()
        {
            Title = GetString(Resource.String.scanning);
            FindViewById<View>(Resource.Id.title_new_devices).Visibility = ViewStates.Visible;

            // A scan already running is cancelled first, so StartDiscovery always begins a new
            // one.
            if (btAdapter.IsDiscovering)
            {
                btAdapter.CancelDiscovery();
            }
            btAdapter.StartDiscovery();
        }

        /// <summary>
        /// An item reads "name\naddress"; the address is its last 17 characters.
        /// </summary>
        private void DeviceListClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            btAdapter.CancelDiscovery();

            // e.Parent is the ListView that was clicked, so the item comes from the right adapter.
            var info = ((ArrayAdapter<string>)((ListView)e.Parent).Adapter).GetItem(e.Position);
            // Text shorter than a 17-character address is ignored, and the activity stays open.
            if (info == null || info.Length < 17)
            {
                return;
            }
            // For example, "Sensor\nXX:XX:XX:XX:XX:XX" has 24 characters, so Substring(7) returns
            // the 17-character address.
            var address = info.Substring(info.Length - 17);

            var intent = new Intent();
            intent.PutExtra(EXTRA_DEVICE_ADDRESS, address);
            SetResult(Result.Ok, intent);
            Finish();
        }

        /// <summary>
        /// Holds the activity so that it can reach the activity's private list adapter and its
        /// title.
        /// </summary>
        private sealed class DiscoveryReceiver : BroadcastReceiver
        {
            private readonly BTDeviceListActivity activity;

            public DiscoveryReceiver(BTDeviceListActivity activity)
            {
                this.activity = activity;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothDevice.ActionFound)
                {
                    var device = (BluetoothDevice)intent.GetParcelableExtra(BluetoothDevice.ExtraDevice);
                    // Paired devices are listed already.
                    if (device != null && device.BondState != Bond.Bonded)
                    {
                        // Each report is appended as it comes, with no check against entries
                        // already in the list.
                        activity.newDevicesArrayAdapter.Add(device.Name + "\n" + device.Address);
                    }
                }
                else if (intent.Action == BluetoothAdapter.ActionDiscoveryFinished)
                {
                    activity.Title = activity.GetString(Resource.String.select_device);
                    // The none_found text is added only when the scan added no devices.
                    if (activity.newDevicesArrayAdapter.Count == 0)
                    {
                        activity.newDevicesArrayAdapter.Add(activity.GetString(Resource.String.none_found));
                    }
                }
            }
        }
    }
}
