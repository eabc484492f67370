/*
 * Checks how CalcResults turns step formulas into numbers and how DensitySettingValue keeps its
 * text and decimal forms in step. Results are compared as arrays of the red, green, blue and D
 * values, in that order, built by Values.
 */
using DataValues.Calculation;
using DataValues.Observables;
using DataValues.Records;

namespace PhotolabQC.Tests;

public class CalcResultsTests
{
    /// <summary>
    /// Three steps named Dmin, HD and LD, with typed RGB text and no D density; the formulas below
    /// refer to them as R1 to B3.
    /// </summary>
    private static List<DensitySettingValue> Inputs() =>
    [
        new DensitySettingValue(1, "Dmin", "1", "1", "1", null) { RDensity = "0.15", GDensity = "0.16", BDensity = "0.17" },
        new DensitySettingValue(2, "HD", "1", "1", "1", null) { RDensity = "1.20", GDensity = "1.30", BDensity = "1.40" },
        new DensitySettingValue(3, "LD", "1", "1", "1", null) { RDensity = "0.60", GDensity = "0.70", BDensity = "0.80" },
    ];

    [Fact]
    public void GetResultsEvaluatesStepReferencesDifferencesAndConstants()
    {
        // Step 2 subtracts step 1 in each colour and gives the constant 5 as its D formula. Step 3
        // mixes a valid reference, an unknown X3 and an empty formula.
        var formulas = new List<ControlResult>
        {
            new(1, "Dmin", 0, "R1", "G1", "B1", null),
            new(2, "HD-Dmin", 1, "R2-R1", "G2-G1", "B2-B1", "5"),
            new(3, "LD", 2, "R3", "X3", "", null),
        };

        var results = CalcResults.GetResults(formulas, Inputs());

        Assert.Equal([0.15m, 0.16m, 0.17m, null], Values(results[0]));
        // 1.20 - 0.15 = 1.05, 1.30 - 0.16 = 1.14 and 1.40 - 0.17 = 1.23, while the constant gives
        // 5.
        Assert.Equal([1.05m, 1.14m, 1.23m, 5m], Values(results[1]));
        // X3 and the empty formula both give null rather than failing.
        Assert.Equal([0.60m, null, null, null], Values(results[2]));
    }

    [Fact]
    public void GetResultIsCalculationMinusAimPerStep()
    {
        var calcs = new List<DensitySettingValue> { new(1, 1.20m, 1.10m, null, null), new(2, 0.5m, 0.5m, 0.5m, 0.5m) };
        var aims = new List<DensitySettingValue> { new(1, 1.00m, 1.15m, 0.9m, null) };

        // Only step 1 has an aim, so step 2 drops out. 1.20 - 1.00 = 0.20 and 1.10 - 1.15 = -0.05,
        // while a null calculation stays null even against an aim of 0.9.
        var result = CalcResults.GetResult(calcs, aims);

        var only = Assert.Single(result);
        Assert.Equal([0.20m, -0.05m, null, null], Values(only.DensityReading));
    }

    [Fact]
    public void GetDensityResultIsNullWhenEveryDensityIsNull()
    {
        // A step with no densities at all yields null rather than readings.
        Assert.Null(CalcResults.GetDensityResult([new DensitySettingValue(1, "Dmin")]));
        var readings = CalcResults.GetDensityResult(Inputs());
        Assert.Equal(new short[] { 1, 2, 3 }, readings.Select(p => p.Step));
        Assert.Equal(1.30m, readings[1].GDensityValue);
    }

    [Fact]
    public void DensitySettingValueKeepsTextAndNumberInStepAndKnowsWhenAllIsSet()
    {
        var value = new DensitySettingValue(1, "Dmin", "1", "1", "1", null);
        var changed = new List<string?>();
        value.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        value.RDensity = "1.69";
        value.GDensityValue = 1.5m;
        value.BDensity = "x";

        Assert.Equal(1.69m, value.RDensityValue);
        // A decimal set through GDensityValue appears in GDensity as two-decimal text, and
        // unparsable text leaves the value null.
        Assert.Equal("1.50", value.GDensity);
        Assert.Null(value.BDensityValue);
        Assert.False(value.AllSet);
        Assert.Contains("RDensityValue", changed);
        Assert.Contains("AllSet", changed);

        value.BDensity = "0.9";
        Assert.True(value.AllSet);
        Assert.True(value.IsDMin);
        value.Clear();
        Assert.Null(value.RDensity);
        Assert.False(value.AllSet);
        Assert.True(new DensitySettingValue(2, 1.2m, 1.3m, 1.4m, null).AllSet);
    }

    private static decimal?[] Values(DensityReading r) => [r.RDensityValue, r.GDensityValue, r.BDensityValue, r.DDensityValue];
}
