/*
 * Writes a string, an int, a float, a bool and a string list through Settings, restarts the host,
 * and reads each one back through a new Settings object with the same name. A settings name that
 * has never been written gives the default that was passed in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.StandIn;
using CalnoRen.CalbeNia.Utils;

namespace CalnoRen.CalbeNia.Tests
{
    /// <summary>CalnoRen.CalbeNia's Settings on the stand-in's SharedPreferences (a file under the app's data folder).</summary>
    public class SettingsTests : IDisposable
    {
        public SettingsTests()
        {
            Host.DataDir = Path.Combine(Path.GetTempPath(), "calbenia-settings-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose()
        {
            Host.Restart();
            Directory.Delete(Host.DataDir, true);
        }

        [Fact]
        public void Settings_keep_their_values_across_a_restart()
        {
            var settings = new Settings("pstouch");
            settings.SetString("folder", "/sdcard/PSTouch");
            settings.SetInt("count", 7);
            settings.SetFloat("potential", 0.25f);
            settings.SetBool("autosave", true);
            // The second entry holds quotes so that the stored list must keep embedded quotes
            // intact.
            settings.SetStringCollection("recent", new List<string> { "a.pssession", "b \"c\".pssession" });

            // After the restart, values can only come from the preferences file, not from anything
            // held in memory.
            Host.Restart();

            var again = new Settings("pstouch");
            Assert.Equal("/sdcard/PSTouch", again.GetString("folder", null));
            Assert.Equal(7, again.GetInt("count", 0));
            Assert.Equal(0.25f, again.GetFloat("potential", 0));
            Assert.True(again.GetBool("autosave", false));
            Assert.Equal(new[] { "a.pssession", "b \"c\".pssession" }, again.GetStringCollection("recent", new string[0]));
            // "other" has no "recent" entry, so the default array is returned as given.
            Assert.Equal(new[] { "x" }, new Settings("other").GetStringCollection("recent", new[] { "x" }));
        }
    }
}
