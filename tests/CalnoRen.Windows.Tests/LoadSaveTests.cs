/*
 * Round-trips session, recovery, method and CSV files through LoadSaveHelperFunctions on temporary
 * paths, and checks what loading does with files it cannot read. Some tests expect an exception
 * after the file has been written and then load that file anyway. Loading a file that is not a
 * session empties the session passed in, while a path with no extension leaves it as it was.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalnoRen.Data;
using CalnoRen.Plottables;
using CalnoRen.Techniques;

namespace CalnoRen.Windows.Tests
{
    /// <summary>Job 1: load and save .pssession, .psmethod and CSV files with LoadSaveHelperFunctions.</summary>
    public class LoadSaveTests
    {
        [Fact]
        public void SessionFileSavedAndLoadedBack()
        {
            string path = TestData.TempFile("run.pssession");
            var session = new SessionManager();
            Measurement m = TestData.SweepOverResistor();
            session.AddMeasurement(m, false, false);
            session.MethodForEditor = m.Method;

            // The file is written; remembering its folder (PrevSaveDialogPath) then starts the
            // class's static fields, whose firmware names are hidden strings, and that fails.
            Exception hidden = Record.Exception(() => LoadSaveHelperFunctions.SaveSessionFile(path, session));
            Assert.IsType<TypeInitializationException>(hidden);

            // The reload shows the file was complete before the exception was thrown.
            SessionManager loaded = LoadSaveHelperFunctions.LoadSessionFile(path);
            Curve curve = loaded.Single().GetCurveArray().Single();
            Assert.Equal(11, curve.NPoints);
            // Last of the 11 points: 0.5 V across 10 kΩ, times 1e6, gives 50.
            Assert.Equal(0.5 / 10_000 * 1e6, curve.GetYValue(10), 6);
            // Loading sets the editor method's filename to the file's name alone, not to the full
            // temporary path.
            Assert.Equal("run.pssession", loaded.MethodForEditor.MethodFilename);
        }

        [Fact]
        public void RecoveryFileSavedWithoutRenamingTheEditorsMethod()
        {
            string path = TestData.TempFile("recovery.pssession");
            var session = new SessionManager();
            Measurement m = TestData.SweepOverResistor();
            session.AddMeasurement(m, false, false);
            session.MethodForEditor = m.Method;
            // The name set here is the one the recovery save must leave in place.
            session.MethodForEditor.MethodFilename = "run.pssession";

            LoadSaveHelperFunctions.SaveRecoveryFile(path, session);

            // After the recovery save the editor's method is still named run.pssession, not
            // recovery.pssession, yet the file loads with all 11 points.
            Assert.Equal("run.pssession", session.MethodForEditor.MethodFilename);
            Assert.Equal(11, LoadSaveHelperFunctions.LoadSessionFile(path).Single().GetCurveArray().Single().NPoints);
        }

        [Fact]
        public void MethodFileSavedThenLoadStopsAtHiddenExtension()
        {
            string path = TestData.TempFile("sweep.psmethod");
            var method = new LinearSweep { EndPotential = 0.7f };
            LoadSaveHelperFunctions.SaveMethod(method, path, "tests");
            // Only the file's size is checked here, because reading it back throws.
            Assert.True(new FileInfo(path).Length > 0);

            // LoadMethod compares the extension with a hidden string (StringResolver), whose
            // resource is not in the tree.
            Assert.ThrowsAny<Exception>(() => LoadSaveHelperFunctions.LoadMethod(path));
        }

        [Fact]
        public void CurvesSavedAsCsv()
        {
            string path = TestData.TempFile("curves.csv");
            Measurement m = TestData.SweepOverResistor();
            var curves = new Dictionary<Curve, Measurement> { { m.GetCurveArray()[0], m } };
            LoadSaveHelperFunctions.SaveCurvesCSV(path, "notes", curves);

            string[] lines = File.ReadAllLines(path);
            Assert.Contains(lines, l => l.Contains("notes"));
            // Accepts 0.5 written plainly, padded with spaces or in exponent form, so the test
            // does not depend on the CSV number format.
            Assert.Contains(lines, l => l.Replace(" ", "").Contains("0.5") || l.Contains("5E-01"));
        }

        [Fact]
        public void FileThatIsNotASessionIsRefusedAndLeavesTheSessionEmpty()
        {
            string path = TestData.TempFile("notes.pssession");
            // The file has the session extension but plain text content.
            File.WriteAllText(path, "this is not a session file", System.Text.Encoding.Unicode);
            var session = new SessionManager();
            session.AddMeasurement(TestData.SweepOverResistor(), false, false);

            Assert.ThrowsAny<Exception>(() => LoadSaveHelperFunctions.LoadDataAnyFormat(session, path));
            // The exception comes after the measurement already in the session has been removed,
            // so nothing is left in it.
            Assert.Empty(session);
        }

        [Fact]
        public void PathWithoutExtensionLoadsNothingAndKeepsTheSession()
        {
            var session = new SessionManager();
            session.AddMeasurement(TestData.SweepOverResistor(), false, false);
            // A path with no extension matches no format: no exception is thrown and the session
            // keeps its one measurement.
            LoadSaveHelperFunctions.LoadDataAnyFormat(session, TestData.TempFile("noextension"));
            Assert.Single(session);
        }
    }
}
