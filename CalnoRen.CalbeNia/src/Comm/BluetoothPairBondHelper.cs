/*
 * Bonds a Bluetooth device before use by turning Android's asynchronous bond broadcast into an
 * awaitable result. PairIfUnPaired registers a BondReceiver around CreateBond and waits for the
 * receiver to complete a TaskCompletionSource. The finally block unregisters and disposes the
 * receiver and filter on every exit path.
 */
using System;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;

namespace CalnoRen.CalbeNia.Comm
{
    public static class BluetoothPairBondHelper
    {
        public static async Task<bool> PairIfUnPaired(BluetoothDevice device)
        {
            // Only Bond.None starts pairing; a device that is already Bonding or Bonded returns
            // true at once, without waiting.
            if (device.BondState == Bond.None)
            {
                var taskCompletionSource = new TaskCompletionSource<bool>();

                var bondReceiver = new BondReceiver(taskCompletionSource);

                var filter = new IntentFilter(BluetoothDevice.ActionBondStateChanged);
                // The receiver is registered before CreateBond so that a fast state change is not
                // missed.
                Android.App.Application.Context
                    .RegisterReceiver(bondReceiver, filter);

                try
                {
                    // False means the bond request could not start, so no broadcast is awaited.
                    if (!device.CreateBond())
                    {
                        return false;
                    }

                    // The BroadcastReceiver will receive the intent when the bond state has changed
                    return await taskCompletionSource.Task;
                }

                finally
                {
                    Android.App.Application.Context.UnregisterReceiver(bondReceiver);
                    bondReceiver.Dispose();
                    filter.Dispose();
                }
            }

            return true;
        }

        public class BondReceiver : BroadcastReceiver
        {
            readonly TaskCompletionSource<bool> taskCompletionSource;
            public BondReceiver(TaskCompletionSource<bool> taskCompletionSource)
            {
                this.taskCompletionSource = taskCompletionSource;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothDevice.ActionBondStateChanged)
                {
                    // Intermediate states such as Bonding match neither branch and leave the task
                    // pending, and a missing extra reads as int.MinValue, which also matches
                    // neither. The broadcast's device is not compared with the one being paired.
                    var bondState = (Bond)intent.GetIntExtra(BluetoothDevice.ExtraBondState, int.MinValue);

                    if (bondState == Bond.None)
                    {
                        taskCompletionSource.SetResult(false);
                    }
                    else if (bondState == Bond.Bonded)
                    {
                        taskCompletionSource.SetResult(true);
                    }
                }
            }
        }
    }
}
