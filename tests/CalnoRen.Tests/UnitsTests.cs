/*
 * Checks the unit types: which metric prefix a value gets and how far it scales, that a unit
 * survives a round trip through its JSON bag, and how Time and Hertz format numbers. The
 * formatting tests set the current culture to invariant first, so the expected text uses a dot as
 * the decimal point whatever the machine's locale.
 */
using System.Globalization;
using CalnoRen.Units;

namespace CalnoRen.Tests;

public class UnitsTests
{
    [Theory]
    [InlineData(0.0042, "mA", 4.2)]
    [InlineData(4.2e-6, "µA", 4.2)]
    [InlineData(1500, "kA", 1.5)]
    [InlineData(0.05, "mA", 50)]
    public void ValueGetsTheFittingPrefix(double value, string unitWithPrefix, double scaled)
    {
        var unit = new Ampere();
        Prefix prefix = unit.GetPrefix(value);
        Assert.Equal(unitWithPrefix, unit.GetUnitWithPrefix(value));
        // With the mA row, 0.0042 / Factor must give 4.2 to nine decimals, so the milli prefix
        // scales by 1e-3; 0.05 in the same way gives 50 mA.
        Assert.Equal(scaled, value / prefix.Factor, 9);
    }

    [Fact]
    public void UnitRoundTripsThroughItsBag()
    {
        var unit = new Hertz();
        Unit copy = Unit.FromJsonBag(unit.ToJsonBag(), null);
        Assert.IsType<Hertz>(copy);
        Assert.Equal(unit, copy);
        Assert.Equal("kHz", copy.GetUnitWithPrefix(2000));
    }

    [Theory]
    [InlineData(0.5, "0.50")]
    [InlineData(2.5, "2.5")]
    [InlineData(12.346, "12.35")]
    [InlineData(123.4, "123")]
    public void TimeKeepsMoreDecimalsForShortTimes(double seconds, string text)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(text, new Time().Format(seconds));
    }

    [Fact]
    public void HertzFromOneThousandUpIsShownInKiloHertz()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal("5 kHz", new Hertz().Format(5000));
    }
}
