/*
 * Tests the file jobs in LoadSaveHelperFunctions. One test saves and reloads a LinearSweep method
 * file, builds a session with one measurement and curve, saves and loads it, and exports the curve
 * to CSV. The other checks that MakeRelative keeps folder names unchanged. Each test works in its
 * own temp folder with the host's data folder inside it, and Dispose restarts the host before
 * deleting that folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Android.StandIn;
using CalnoRen.Comm;
using CalnoRen.Data;
using CalnoRen.DataFiles;
using CalnoRen.Plottables;
using CalnoRen.Techniques;
using CalnoRen.Units;

namespace CalnoRen.CalbeNia.Tests
{
    /// <summary>CalnoRen.CalbeNia's file jobs (LoadSaveHelperFunctions).</summary>
    public class FileJobTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "calbenia-files-" + Guid.NewGuid().ToString("N"));

        public FileJobTests()
        {
            Directory.CreateDirectory(dir);
            Host.DataDir = Path.Combine(dir, "data");
        }

        public void Dispose()
        {
            Host.Restart();
            Directory.Delete(dir, true);
        }

        /// <summary>A measured curve: potentials and currents as the instrument reports them.</summary>
        private static Curve MakeCurve(string title)
        {
            var x = new DataArray("Potential", new Volt(), DataArrayType.Potential);
            var y = new DataArray("Current", new MicroAmpere(), DataArrayType.Current);
            // Three points: potentials 0, 0.5 and 1.0 V against currents 1, 3 and 5 µA, all in the
            // 10 µA range.
            for (int i = 0; i < 3; i++)
            {
                x.Add(new VoltageReading(0.5 * i, ReadingStatus.OK));
                y.Add(new CurrentReading(2.0 * i + 1, new CurrentRange(CurrentRanges.cr10uA), ReadingStatus.OK));
            }
            x.Finish();
            y.Finish();
            return new Curve(x, y, title);
        }

        [Fact]
        public void Method_and_session_are_saved_and_loaded_and_curves_exported_as_csv()
        {
            var methodPath = Path.Combine(dir, "sweep" + MethodFile2.Extension);
            LoadSaveHelperFunctions.SaveMethod(new LinearSweep { BeginPotential = -0.4f, EndPotential = 0.6f, StepPotential = 0.01f, Scanrate = 0.1f }, methodPath);
            var method = Assert.IsType<LinearSweep>(LoadSaveHelperFunctions.LoadMethod(methodPath));
            Assert.Equal(0.6f, method.EndPotential);
            // A loaded method records the full path of the file it came from.
            Assert.Equal(Path.GetFullPath(methodPath), method.MethodFilename);

            var curve = MakeCurve("line");
            var measurement = new Measurement { Method = method, Title = "first" };
            // The curve's arrays go into the measurement's data set as well as the curve, as both
            // are added here before the session is saved.
            measurement.DataSet.AddDataArray(curve.XAxisDataArray);
            measurement.DataSet.AddDataArray(curve.YAxisDataArray);
            measurement.AddCurve(curve);
            var session = new SessionManager();
            session.AddMeasurement(measurement, true, true);
            session.MethodForEditor = method;
            var sessionPath = Path.Combine(dir, "run" + SessionFile.SESSIONFILE_EXTENSION);
            LoadSaveHelperFunctions.SaveSessionFile(sessionPath, session);

            var loaded = new SessionManager();
            LoadSaveHelperFunctions.LoadDataAnyFormat(loaded, sessionPath);
            // An empty AddDataError means the session loaded without errors.
            Assert.Equal(string.Empty, LoadSaveHelperFunctions.AddDataError);
            var m = Assert.Single(loaded.Measurements);
            Assert.Equal(curve.GetYValues(), Assert.Single(m.GetCurveArray()).GetYValues());
            // After loading a session, the editor's method carries the session file name, not the
            // method file's path.
            Assert.Equal("run" + SessionFile.SESSIONFILE_EXTENSION, loaded.MethodForEditor.MethodFilename);

            var csvPath = Path.Combine(dir, "run.csv");
            LoadSaveHelperFunctions.SaveCurvesCSV(csvPath, new Dictionary<Curve, Measurement> { { curve, measurement } });
            // The CSV is read back as UTF-16 little-endian (Encoding.Unicode).
            var lines = File.ReadAllLines(csvPath, Encoding.Unicode);
            // With spaces removed, the third point, 1 V against 5 µA, is expected as the row
            // "1,5".
            Assert.Contains("1,5", lines.Select(l => l.Replace(" ", "")));
        }

        [Fact]
        public void A_path_is_made_relative_with_its_folder_names_as_they_are()
        {
            string before = LoadSaveHelperFunctions.CurrentPath;
            // CurrentPath is shared, so it is set for this test and put back in finally.
            LoadSaveHelperFunctions.CurrentPath = dir;
            try
            {
                // The folder name with a space stays "my data", and the parts are joined with a
                // backslash.
                Assert.Equal(@"my data\sweep.pms", LoadSaveHelperFunctions.MakeRelative(Path.Combine(dir, "my data", "sweep.pms")));
            }
            finally
            {
                LoadSaveHelperFunctions.CurrentPath = before;
            }
        }
    }
}
