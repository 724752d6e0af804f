/*
 * Builds test input for the Windows tests: a fresh, empty folder for each temporary file, and a
 * swept measurement over a resistor.
 */
using System;
using System.IO;
using CalnoRen;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Small writers of test input.</summary>
    internal static class TestData
    {
        internal static string TempFile(string name)
        {
            // "N" writes the GUID as 32 digits without hyphens. Each call gets its own folder, so
            // names like run.pssession never clash. The file itself is not created.
            string dir = Path.Combine(Path.GetTempPath(), "calnoren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>A linear sweep over a 10 kOhm resistor: i = E / R, in uA.</summary>
        internal static Measurement SweepOverResistor(int points = 11, string title = "sweep")
        {
            LinearSweep method = new LinearSweep();
            var potentials = new DataArrayPotentials("potential", DataArrayType.Potential);
            var currents = new DataArrayCurrents("current", DataArrayType.Current);
            for (int i = 0; i < points; i++)
            {
                // Potentials start at -0.5 V and rise in 0.1 V steps, so 11 points end at 0.5 V
                // and 3 points end at -0.3 V.
                double e = -0.5 + i * 0.1;
                potentials.Add(new VoltageReading(e, ReadingStatus.OK));
                // 0.5 V / 10000 Ω = 5e-5 A, and times 1e6 that is 50 µA. All readings use the
                // first available range.
                currents.Add(new CurrentReading(e / 10_000 * 1e6, CurrentRange.AvailableCurrentRanges[0], ReadingStatus.OK));
            }
            Measurement m = new Measurement(method);
            m.AddCurve(new Curve(potentials, currents, title));
            return m;
        }
    }
}
