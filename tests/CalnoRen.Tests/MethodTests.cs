/*
 * Creates methods by method id or technique number and validates them against device capability
 * objects. Methods are also saved and loaded through current and old method files, and the tests
 * check the hex parameter blocks and script text made for a device. MakeLsv builds a linear sweep
 * with conditioning, deposition and equilibration times set to zero. Its duration and point count
 * then depend only on the potentials, the step and the scan rate. Tests that write files use a
 * Guid-named temp path and delete it in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using CalnoRen.DataFiles;
using CalnoRen.Devices;
using CalnoRen.Techniques;

namespace CalnoRen.Tests;

/// <summary>Creating and validating methods, method files.</summary>
public class MethodTests
{
    private static LinearSweep MakeLsv(float begin, float end, float step, float scanrate)
    {
        var lsv = (LinearSweep)Method.FromMethodID(LinearSweep.MethodID);
        lsv.ConditioningTime = 0f;
        lsv.DepositionTime = 0f;
        lsv.EquilibrationTime = 0f;
        lsv.BeginPotential = begin;
        lsv.EndPotential = end;
        lsv.StepPotential = step;
        lsv.Scanrate = scanrate;
        return lsv;
    }

    [Fact]
    public void CreateValidateAndEstimate_RefusesBeginPotentialOutOfRange()
    {
        // Technique number 5 creates a CyclicVoltammetry.
        Assert.IsType<CyclicVoltammetry>(Method.FromTechniqueNumber(5));
        var caps = new EmStatPicoCapabilities();
        var lsv = MakeLsv(-0.5f, 0.5f, 0.01f, 0.1f);

        Assert.DoesNotContain(lsv.Validate(caps), e => e.IsFatal);
        // 1 V at 0.1 V/s: about 10 s, one interval either way for the points rounding.
        Assert.InRange(lsv.GetMinimumEstimatedMeasurementDuration(caps), 9.9f, 10.2f);

        // A begin potential of 5 V lies outside the capabilities' range. It gives exactly one
        // fatal error, on BeginPotential, and the message quotes caps.MaxPotential.
        lsv.BeginPotential = 5f;
        var error = Assert.Single(lsv.Validate(caps), e => e.IsFatal);
        Assert.Equal(enumTechniqueParameter.BeginPotential, error.Parameter);
        Assert.Equal(string.Format("E-begin is outside the maximum potential range of {0} V", caps.MaxPotential), error.Message);
        Assert.True(lsv.HasValidationErrors(caps));
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    [InlineData(5)]
    [InlineData(10)]
    [InlineData(12)]
    [InlineData(13)]
    [InlineData(14)]
    [InlineData(17)]
    public void MethodIdOfEachTechnique_CreatesThatTechniqueAgain(int technique)
    {
        Method m = Method.FromTechniqueNumber(technique);
        // The id from GetMethodID must create the same type again, with the same technique number.
        Method again = Method.FromMethodID(m.GetMethodID());
        Assert.IsType(m.GetType(), again);
        Assert.Equal(technique, again.Technique);
    }

    [Fact]
    public void UnknownIdsAndNumbers_AreRefused()
    {
        // "LSV" is not an accepted method id, and 16 is not an accepted technique number. Both
        // throw a plain Exception with the text shown.
        Assert.Equal("Method ID unknown: LSV", Assert.Throws<Exception>(() => Method.FromMethodID("LSV")).Message);
        Assert.Equal("Technique ID unknown: 16", Assert.Throws<Exception>(() => Method.FromTechniqueNumber(16)).Message);
    }

    [Fact]
    public void PsmethodFile_SavedAndLoaded_KeepsTechniqueAndSettings()
    {
        var lsv = MakeLsv(-0.4f, 0.6f, 0.005f, 0.05f);
        // The Guid makes the temp file name unique, so parallel runs do not collide.
        string path = Path.Combine(Path.GetTempPath(), "calnoren-" + Guid.NewGuid() + MethodFile2.Extension);
        try
        {
            using (var file = File.Create(path))
                MethodFile2.Save(lsv, file, path, true, "tests");

            Method loaded;
            using (var reader = new StreamReader(path))
                loaded = MethodFile.LoadAnyMethodFile(reader, path, false);

            // Saving records the file path on the method as MethodFilename.
            Assert.Equal(path, lsv.MethodFilename);
            var back = Assert.IsType<LinearSweep>(loaded);
            Assert.Equal(-0.4f, back.BeginPotential);
            Assert.Equal(0.6f, back.EndPotential);
            Assert.Equal(0.005f, back.StepPotential);
            Assert.Equal(0.05f, back.Scanrate);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void MultistepPsmethod_SavedAndLoaded_KeepsEachLevel()
    {
        var ma = (MultistepAmperometry)Method.FromMethodID(MultistepAmperometry.MethodID);
        // The step count is set before levels 0 and 1 are filled in.
        ma.nSteps = 2;
        ma.Levels[0].Level = 0.3f;
        ma.Levels[0].Duration = 2f;
        ma.Levels[0].UseMinLimit = true;
        ma.Levels[0].MinLimit = -5f;
        ma.Levels[1].Level = -0.2f;
        ma.Levels[1].Duration = 4f;
        ma.Levels[1].UseMaxLimit = true;
        ma.Levels[1].MaxLimit = 7f;
        ma.Levels[1].Record = false;
        ma.Levels[1].UseTriggerOnStart = true;
        ma.Levels[1].TriggerValueOnStart = 3;

        var text = new StringWriter();
        // The method is serialized to text and read back from that text, with no file involved.
        MethodFile2.Serialize(ma, text);
        var back = Assert.IsType<MultistepAmperometry>(MethodFile2.Deserialize(text.ToString()));

        Assert.Equal(2, back.nSteps);
        // Fields that were not set keep their starting values through the round trip, for example
        // Record true and TriggerValueOnStart 0 on level 0.
        Assert.Equal((0.3f, 2f, true, -5f, false, true, false, 0), (back.Levels[0].Level, back.Levels[0].Duration,
            back.Levels[0].UseMinLimit, back.Levels[0].MinLimit, back.Levels[0].UseMaxLimit, back.Levels[0].Record, back.Levels[0].UseTriggerOnStart, back.Levels[0].TriggerValueOnStart));
        Assert.Equal((-0.2f, 4f, false, true, 7f, false, true, 3), (back.Levels[1].Level, back.Levels[1].Duration,
            back.Levels[1].UseMinLimit, back.Levels[1].UseMaxLimit, back.Levels[1].MaxLimit, back.Levels[1].Record, back.Levels[1].UseTriggerOnStart, back.Levels[1].TriggerValueOnStart));
    }

    [Fact]
    public void PsmethodText_WithoutMethodName_IsRefused()
    {
        // Text without a method name line throws FormatException.
        Assert.Throws<FormatException>(() => MethodFile2.Deserialize("NOTES=no method here\nBegin_E=0.1\n"));
    }

    /// <summary>An old scan method file: notes, technique, E0-E10, t0-t9 and the settings lines.</summary>
    private static string OldScanMethodFile(int technique) =>
        string.Join("\n", new[] { "first note", "second note", technique.ToString() }
            .Concat(Enumerable.Repeat("0", 11))
            .Concat(Enumerable.Repeat("0", 10))
            .Concat(new[] { "0", "50", "0.001", "1E-06", "0.25", "0.05", "0.1", "2", "0", "0" }));

    [Fact]
    public void OldScanMethodFile_IsRead()
    {
        using var reader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes(OldScanMethodFile(0))));
        MethodFile file = MethodFile.FromStream(reader, "old.pssm");

        var lsv = Assert.IsType<LinearSweep>(Assert.IsType<ScanMethodFile>(file).Method);
        // The two note lines are joined with Environment.NewLine.
        Assert.Equal("first note" + Environment.NewLine + "second note", lsv.Notes);
        // The peak height, peak width, smooth level and current range values come from the
        // settings lines after the E and t blocks.
        Assert.Equal(0.25f, lsv.MinPeakHeight);
        Assert.Equal(0.05f, lsv.MinPeakWidth);
        Assert.Equal(2, lsv.SmoothLevel);
        Assert.Equal(1000f, lsv.Ranging.MaximumCurrentRange.Factor);
        Assert.Equal(1f, lsv.Ranging.MinimumCurrentRange.Factor);
        Assert.False(lsv.CellOnAfterMeasurement);
    }

    [Fact]
    public void OldMethodFile_WithoutTechniqueLine_IsRefused()
    {
        // The third line is not a number, so the technique id is missing.
        using var reader = new StreamReader(new MemoryStream(System.Text.Encoding.UTF8.GetBytes("note\nnote\nno number\n")));
        var e = Assert.Throws<FormatException>(() => MethodFile.FromStream(reader, "old.txt"));
        Assert.StartsWith("Missing technique ID", e.Message);
    }

    [Fact]
    public void OldScanMethodFile_SavedAndLoaded_KeepsTheStirrer()
    {
        var lsv = MakeLsv(-0.4f, 0.6f, 0.005f, 0.05f);
        lsv.UseStirrer = true;
        lsv.Notes = "note";
        string path = Path.Combine(Path.GetTempPath(), "calnoren-" + Guid.NewGuid() + MethodFile.ScanMethodExtension);
        try
        {
#pragma warning disable CS0612 // Save is marked obsolete
            // Save is marked obsolete, so the warning is turned off just around this call.
            new ScanMethodFile(lsv).Save(path);
#pragma warning restore CS0612
            using var reader = new StreamReader(path);
            // UseStirrer survives writing and reading the old format.
            Assert.True(MethodFile.FromStream(reader, path).Method.UseStirrer);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Theory]
    [InlineData(ExtraValueMask.BipotWE, ExtraValueMask.BipotWE)]
    [InlineData(ExtraValueMask.Reverse, ExtraValueMask.None)]
    public void SquareWaveParameterBlockV0_DropsOnlyAStrayReverseCurrent(ExtraValueMask selected, ExtraValueMask kept)
    {
        var caps = new EmStatPicoCapabilities();
        var swv = (SquareWave)Method.FromMethodID(SquareWave.MethodID);
        swv.ExtraValueMsk = selected;

        // ToHex can change ExtraValueMsk: a Reverse selection is dropped to None, while BipotWE is
        // kept.
        EncodedMethod block = swv.ToHex(caps.HexBlobVersion, caps);

        Assert.Equal(kept, swv.ExtraValueMsk);
        int channel = kept == ExtraValueMask.BipotWE ? caps.ChannelWE2 : 0;
        // Byte 47 of the block holds the channel. It is ChannelWE2 when BipotWE is kept, and 0
        // otherwise.
        Assert.Equal(channel, ((EncodedMethodV0)block)[47]);
    }

    [Fact]
    public void PadDcModeOnEmStat_PulseTimeBeyondTheParameterBlock_IsRefused()
    {
        var caps = new Emstat3Capabilities();
        var pad = (PulsedAmpDetection)Method.FromMethodID(PulsedAmpDetection.MethodID);
        pad.tMode = PulsedAmpDetection.enumMode.DirectCurrent;
        pad.IntervalTime = 10f;
        pad.RunTime = 100f;

        // A pulse time of 4.6 passes validation and can be encoded into the block. At 4.8 there is
        // one fatal error, on PulseTime.
        pad.PulseTime = 4.6f;
        Assert.DoesNotContain(pad.Validate(caps), e => e.IsFatal);
        pad.ToHex(caps.HexBlobVersion, caps);

        pad.PulseTime = 4.8f;
        var error = Assert.Single(pad.Validate(caps), e => e.IsFatal);
        Assert.Equal(enumTechniqueParameter.PulseTime, error.Parameter);
    }

    [Fact]
    public void SweepOnAnOlderDevice_CountsOnePointPerStepAndTheBegin()
    {
        var lsv = MakeLsv(0f, 1f, 0.3f, 0.1f);
        // With begin 0, end 1 and step 0.3, the points are the begin plus the steps at 0.3, 0.6
        // and 0.9, which makes 4.
        Assert.Equal(4, lsv.GetRealNPoints(new Emstat3Capabilities()));
    }

    [Fact]
    public void StartPotentialRange_OutsideTheLimits_IsClampedAndUsed()
    {
        // The allowed range runs from 10 mV to 100 mV.
        var ranging = new AutoRangingPotential(new PotentialRange(PotentialRanges.pr10mV), new PotentialRange(PotentialRanges.pr100mV));

        // 1 V is above the maximum, so it is clamped to 100 mV and becomes the current range as
        // well. Below, 1 mV is raised to 10 mV in the same way.
        ranging.StartPotentialRange = new PotentialRange(PotentialRanges.pr1V);
        Assert.Equal((PotentialRanges.pr100mV, PotentialRanges.pr100mV), (ranging.StartPotentialRange.PR, ranging.PotentialRange.PR));

        ranging.StartPotentialRange = new PotentialRange(PotentialRanges.pr1mV);
        Assert.Equal((PotentialRanges.pr10mV, PotentialRanges.pr10mV), (ranging.StartPotentialRange.PR, ranging.PotentialRange.PR));
    }

    [Fact]
    public void GalvanostaticImpedanceIteration_NewlyCreated_SavesAndLoads()
    {
        var text = new StringWriter();
        MethodFile2.Serialize(Method.FromMethodID(ImpedimetricGstatIterationMethod.MethodID), text);

        var back = Assert.IsType<ImpedimetricGstatIterationMethod>(MethodFile2.Deserialize(text.ToString()));
        // A newly created method has an applied current range of cr1uA after the round trip.
        Assert.Equal(CurrentRanges.cr1uA, back.AppliedCurrentRange.Range);
    }

    [Fact]
    public void FastAmperometryWithTheSe2Potential_DeclaresTheArrayItMeasuresInto()
    {
        var caps = new EmStat4LRCapabilities();
        var fa = (FastAmperometry)Method.FromMethodID(FastAmperometry.MethodID);
        fa.ExtraValueMsk = ExtraValueMask.SE2vsXPotential;
        // The selection is registered on the capabilities too, so the script includes the extra
        // value.
        caps.GetMethodESPSelection()[fa.GetMethodID()] = ExtraValueMask.SE2vsXPotential;

        string[] lines = fa.ToMethodScript(caps).ToString().Split('\n').Select(l => l.Trim()).ToArray();
        // The last argument of the meas_loop_fa line names the variable the extra value is stored
        // in, and that name must be declared as an array.
        string se2 = lines.Single(l => l.StartsWith("meas_loop_fa ")).Split(',').Last();
        Assert.Contains(lines, l => l.StartsWith($"array {se2} "));
    }

    [Fact]
    public void TriggerOnStart_WritesTheValueInHex()
    {
        var lsv = MakeLsv(-0.5f, 0.5f, 0.01f, 0.1f);
        lsv.UseTriggerOnStart = true;
        // A trigger value of 10 is written in hex as 0xa.
        lsv.TriggerValueOnStart = 10;

        string[] lines = lsv.ToMethodScript(new EmStat4LRCapabilities()).ToString().Split('\n').Select(l => l.Trim()).ToArray();
        Assert.Contains("set_gpio 0xa", lines);
    }

    [Fact]
    public void HibernationWakingOnTimerAndDoubleTap_WritesTheTriggersInHex()
    {
        MethodScript script = MakeLsv(-0.5f, 0.5f, 0.01f, 0.1f).ToMethodScript(new EmStatPicoCapabilities());
        script.Hibernate = true;
        script.HibernateWakeOnTriggers = WakeOnTriggers.Timer | WakeOnTriggers.DoubleTap;
        script.HibernateForSeconds = 60f;
        // RebuildScript is needed after changing the hibernate properties, so that ToString
        // reflects them.
        script.RebuildScript();

        string[] lines = script.ToString().Split('\n').Select(l => l.Trim()).ToArray();
        // The combined wake triggers are written as the hex mask 0xc, followed by the 60 seconds.
        Assert.Contains(lines, l => l.EndsWith("hibernate 0xc 60"));
    }

    [Fact]
    public void ImpedanceSweepUpToAnEndVersusOcp_RaisesTheEndLimitByHalfAStep()
    {
        var eis = (ImpedimetricMethod)Method.FromMethodID(ImpedimetricMethod.MethodID);
        eis.ScanType = CalnoRen.Techniques.Impedance.enumScanType.PGScan;
        eis.FreqType = CalnoRen.Techniques.Impedance.enumFrequencyType.Fixed;
        eis.BeginPotential = 0f;
        eis.EndPotential = 0.2f;
        eis.StepPotential = 0.1f;
        eis.OCPmode = 2; // only the end potential versus OCP
        eis.OCPMaxOCPTime = 5f;

        string[] lines = eis.ToMethodScript(new EmStatPicoCapabilities()).ToString()
            .Replace(StringTable.Get(-932549333), "").Split('\n').Select(l => l.Trim()).ToArray();
        // The end variable is raised when the begin potential lies below it, lowered otherwise.
        Assert.Contains("if 0 > ch1_cur", lines);
        // Half of the 0.1 V step is 50m. It is subtracted from the end variable when begin 0 lies
        // above it, and added otherwise.
        Assert.Equal(new[] { "sub_var ch1_cur 50m", "else", "add_var ch1_cur 50m", "endif" }, lines.SkipWhile(l => l != "if 0 > ch1_cur").Skip(1).Take(4));
    }

    [Fact]
    public void CurrentLimitsOfACvOnAPico_ReverseTheScanAwayFromTheLimitPassed()
    {
        var cv = (CyclicVoltammetry)Method.FromMethodID(CyclicVoltammetry.MethodID);
        cv.UseLimitMaxValue = true;
        // The limits of 5 and -5 appear in the script as 5u and -5u.
        cv.LimitMaxValue = 5f;
        cv.UseLimitMinValue = true;
        cv.LimitMinValue = -5f;

        string[] lines = cv.ToMethodScript(new EmStatPicoCapabilities()).ToString()
            .Replace(StringTable.Get(-932549333), "").Split('\n').Select(l => l.Trim()).ToArray();
        // Past the upper limit the scan turns back, past the lower limit it turns forward again.
        Assert.Equal(new[] { "if cur > 5u", "set_scan_dir BackwardScan", "endif", "if cur < -5u", "set_scan_dir ForwardScan", "endif" },
            lines.SkipWhile(l => l != "if cur > 5u").Take(6));
    }
}
