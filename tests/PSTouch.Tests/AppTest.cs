using System;
using System.Linq;
using System.Threading;
using Android.StandIn;
using PSTouchHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PSTouch.Tests
{
    /// <summary>
    /// Base of the PSTouch job tests: a fresh app process (own data folder) with MainActivity started
    /// by the host example's AppHost; tap, type, menu, rows and the screen text go through App.
    /// </summary>
    public abstract class AppTest : IDisposable
    {
        protected readonly AppHost App = new AppHost();
        private readonly int crashesBefore;

        protected AppTest()
        {
            lock (Host.Crashes) crashesBefore = Host.Crashes.Count;
            App.Start();
        }

        /// <summary>A job the plot thread still holds (a detection queued by a tap or a mode switch) runs before the app goes.</summary>
        public void Dispose()
        {
            PlotData.Settle();
            App.Dispose();
        }

        /// <summary>Waits until the screen (with what was shown since the last look) holds text.</summary>
        protected string WaitFor(string text, int timeoutMillis = 10000)
        {
            var seen = "";
            var end = Environment.TickCount64 + timeoutMillis;
            while (true)
            {
                seen += App.Screen();
                if (seen.Contains(text)) return seen;
                if (Environment.TickCount64 > end) throw new Xunit.Sdk.XunitException($"\"{text}\" not shown; screen was:\n{seen}");
                Thread.Sleep(50);
            }
        }

        protected static void WaitUntil(Func<bool> condition, int timeoutMillis = 10000)
        {
            var end = Environment.TickCount64 + timeoutMillis;
            while (!MainThread.Invoke(condition))
            {
                if (Environment.TickCount64 > end) throw new TimeoutException("condition not met in " + timeoutMillis + " ms");
                Thread.Sleep(50);
            }
        }

        /// <summary>No exception was thrown on the main thread (an app crash).</summary>
        protected void NoCrash()
        {
            lock (Host.Crashes) Assert.True(Host.Crashes.Count == crashesBefore, string.Join("\n", Host.Crashes.Skip(crashesBefore)));
        }
    }
}
