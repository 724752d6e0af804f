/*
 * Checks the round trip that a device pick relies on. A Caller activity starts a Picker for a
 * result, and a tap on the Picker's button sets an Ok result with an address extra and finishes
 * it. The caller then gets the request code, result code and address back, and the test also
 * checks each activity's lifecycle state at each step.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Widget;

namespace Android.Tests
{
    /// <summary>What the Bluetooth device pick (CalnoRen.CalbeNia's BlueToothChildActivity -> BTDeviceListActivity) rests on:
    /// an activity started for a result, a tap on one of its views, its result back in the caller.</summary>
    public class ActivityTests
    {
        class Caller : Activity
        {
            public int Request; public Result Code; public string Address;
            protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
            {
                // The null-conditional reads leave Address null if the result comes back with no
                // intent or no extras.
                Request = requestCode; Code = resultCode; Address = data?.Extras?.GetString("device_address");
            }
        }

        class Picker : Activity
        {
            protected override void OnCreate(Bundle savedInstanceState)
            {
                base.OnCreate(savedInstanceState);
                FindViewById<Button>(42).Click += (s, e) =>
                {
                    SetResult(Result.Ok, new Intent().PutExtra("device_address", "00:11:22:33:44:55"));
                    Finish();
                };
            }
        }

        [Fact]
        public void Activity_started_for_result_hands_its_result_to_the_caller_after_a_tap()
        {
            var caller = ActivityManager.Launch<Caller>();
            MainThread.Invoke(() => caller.StartActivityForResult(new Intent(caller, typeof(Picker)), 1));
            // WaitIdle lets the queued launch of the Picker run before the test asks which
            // activity is on top.
            MainThread.WaitIdle();
            var picker = Assert.IsType<Picker>(ActivityManager.Top);
            // While the Picker covers the caller, the caller is expected to be stopped, not just
            // paused.
            Assert.Equal(Activity.LifeState.Stopped, caller.State);

            MainThread.Invoke(() => picker.FindViewById<Button>(42).Tap());
            MainThread.WaitIdle();

            Assert.Equal(Activity.LifeState.Destroyed, picker.State);
            Assert.Equal(Activity.LifeState.Resumed, caller.State);
            // The request code 1 passed at launch comes back unchanged with the Ok code and the
            // address the Picker put in its result.
            Assert.Equal((1, Result.Ok, "00:11:22:33:44:55"), (caller.Request, caller.Code, caller.Address));
        }
    }
}
