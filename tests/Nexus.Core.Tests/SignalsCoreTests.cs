/*
 * Checks time operations on signals: shifting a whole data set, linear interpolation, annotations
 * and time-zone change. It also checks the scale bar width and label computed from image width in
 * pixels, pixel size and unit. All times are a fixed UTC start plus a few seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Nexus.Core.Shared;
using Nexus.Core.Shared.Data;
using Nexus.Core.Shared.ViewersSettings.Image;
using Nexus.Core.Signals;
using Nexus.Core.Signals.Types;
using Nexus.Core.Signals.Types.Base;

namespace Nexus.Core.Tests;

public class SignalsCoreTests
{
    private static readonly DateTime T0 = new(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Builds a series of double samples at T0 plus the given seconds, kept in the order given.
    /// </summary>
    private static Sig0Dts<double> Series(params (double sec, double v)[] samples) => new()
    {
        Id = Guid.NewGuid(),
        Value = samples.Select(s => (ISigDt<double>)new Sig0Dt<double> { Time = T0.AddSeconds(s.sec), Value = s.v }).ToList()
    };

    [Fact]
    public void TimeShift_TimeZone_Interpolation_Annotation_ScaleBar()
    {
        TestFolders.Init();
        var sig = Series((1, 2), (3, 6));
        var notes = new SigNotes<string> { Id = Guid.NewGuid(), Value = new List<ISigDt<string>> { new Sig0Dt<string> { Time = T0, Value = "start" } } };
        var ds = new ExperimentDataSet(Guid.Empty) { Data = new() { new ExperimentSignal { Signal = sig }, new ExperimentSignal { Signal = notes } } };

        // ShiftRight moves every signal in the set, the notes as well as the series: 1 s becomes
        // 11 s and 0 s becomes 10 s.
        ds.ShiftRight(TimeSpan.FromSeconds(10));
        Assert.Equal(T0.AddSeconds(11), sig.Value[0].Time);
        Assert.Equal(T0.AddSeconds(10), notes.Value[0].Time);
        ds.ShiftLeft(TimeSpan.FromSeconds(10));
        // ShiftLeft by the same span brings the first sample back to 1 s.
        Assert.Equal(T0.AddSeconds(1), sig.Value[0].Time);

        // Samples 2 at 1 s and 6 at 3 s give 4 at 2 s.
        Assert.Equal(4, sig.GetLinearApproximationValue(T0.AddSeconds(2)));
        var note = sig.GetAnnotationsUiModel(T0.AddSeconds(2), Guid.Empty, "I", "mA", true);
        // The annotation shows the interpolated 4 with three decimals, between the name and the
        // unit.
        Assert.Equal("I 4.000 mA", note.Display());
        // At 9 s, past the last sample, the annotation holds N/A instead of throwing as the plain
        // interpolation does.
        Assert.Equal("N/A", sig.GetAnnotationsUiModel(T0.AddSeconds(9), Guid.Empty, "I", "mA", false).Value);

        var zone = TimeZoneInfo.CreateCustomTimeZone("UTC-5", TimeSpan.FromHours(-5), "UTC-5", "UTC-5");
        new ExperimentSignal { Signal = sig }.SwitchToTimeZone(zone);
        // Switching to UTC-5 moves the stored time forward five hours: 1 s past T0 becomes 5 h 1 s
        // past.
        Assert.Equal(T0.AddHours(5).AddSeconds(1), sig.Value[0].Time);

        // 1024 px of 0.5 µm = 512 µm: a 200 µm bar over 400 px, 312 px when shown 800 px wide.
        Assert.Equal(("400px", "200 µm"), SignalsCore.CalculateScalebarValueAndWidth(1024, 0.5, "µm"));
        Assert.Equal(("312px", "200 µm"), SignalsCore.CalculateScalebarValueAndWidth(1024, 0.5, "µm", 800));
        // With an empty unit the label is the bare number; 400 × 800 / 1024 = 312.5 is why the
        // line above expects 312px.
        Assert.Equal(("200px", "200"), SignalsCore.CalculateScalebarValueAndWidth(1024, 0.5, ""));
    }

    [Fact]
    public void ScaleBarOfDiffractionImageUsesReciprocalUnits()
    {
        // 100 px of 0.02 1/nm = 2 1/nm: the nicest value below it is 1 1/nm on 50 px.
        Assert.Equal(("50px", "1 1/nm"), SignalsCore.CalculateScalebarValueAndWidth(100, 0.02, "1/nm"));
    }

    [Fact]
    public void InterpolationOutsideTheSamplesThrows()
    {
        TestFolders.Init();
        // A time after the last sample throws a plain Exception, identified by its message.
        var ex = Assert.Throws<Exception>(() => Series((1, 2), (3, 6)).GetLinearApproximationValue(T0.AddSeconds(4)));
        Assert.Equal("Date time range exceeded.", ex.Message);
    }

    [Fact]
    public void ImageViewerSettingsCleanSignalTwiceLeavesNoSignal()
    {
        var settings = new ImageViewerSettings { Signal = new Sig2Dt<Generic2DImage> { Id = Guid.NewGuid() } };
        // The second CleanSignal runs when Signal is already null and must not throw.
        settings.CleanSignal();
        settings.CleanSignal();
        Assert.Null(settings.Signal);
    }
}
