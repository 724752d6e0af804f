using Android.App;
using com.calnoren.pstouch;

namespace PSTouch.Tests
{
    /// <summary>
    /// Manual control. The screen opens only on a connected instrument; connecting to the
    /// simulated EmStat Pico stops at the licence exchange (the stand-in holds no licence and the
    /// check stays in force), so the menu refuses.
    /// </summary>
    public class ManualControlTests : AppTest
    {
        [Fact]
        public void Manual_control_stays_closed_when_the_instrument_is_not_licensed()
        {
            App.PlugUsb();
            WaitFor("Failed to connect.");
            Assert.False(AppSession.IsConnected);

            App.Menu("Manual control");
            WaitFor("Please connect to a device first");
            Assert.IsType<MainActivity>(ActivityManager.Top);
            Assert.Null(AppSession.ManualControlActivity);
        }
    }
}
