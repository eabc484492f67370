/*
 * Builds an equipment with four dated readings and checks how they come back as keyed result
 * sources, as one chart panel per step and through the chart window's view data. The readings are
 * saved newest first, so the date order the asserts expect has to come from the read side.
 */
using DataValues.Observables;
using NET6Data;

namespace PhotolabQC.Tests;

public class ChartDataTests
{
    /// <summary>
    /// Four readings of one equipment, saved newest first so that the keys must come from the dates.
    /// </summary>
    internal static async Task<(Data data, Guid equipment)> EquipmentWithReadingsAsync()
    {
        var (data, _, equipment, aim) = await DataTests.LabWithEquipmentAndAimAsync();
        for (int day = 4; day >= 1; day--)
        {
            // Step 1's red grows with the day (0.02 on day 2). Step 3 gets the same values every
            // day, and steps 2 and 4 get none.
            List<DensityReading> results = [new(0.01m * day, 0.02m, 0.03m, null) { Step = 1 }, new(-0.01m, 0m, 0.01m, null) { Step = 3 }];
            Assert.True(data.SaveHistoryResult(null, aim, equipment, new DateTime(2026, 1, day), DateTime.Now, $"day {day}",
                DataTests.Readings(1), DataTests.Readings(1.1m), results));
        }
        return (data, equipment);
    }

    [Fact]
    public async Task ResultsSourcesComeKeyedInDateOrderWithTheirReadings()
    {
        var (data, equipment) = await EquipmentWithReadingsAsync();

        var sources = await data.GetResultsSourcesDictAsync(equipment);

        // Keys run from 0 to 3 with day 1 first, even though day 4 was saved first.
        Assert.Equal([0, 1, 2, 3], sources.Keys);
        Assert.Equal([1, 2, 3, 4], sources.Values.Select(p => p.Date.Day));
        // Each source has four result rows, though only steps 1 and 3 were saved.
        Assert.All(sources.Values, p => Assert.Equal(4, p.Parameters.Results.Count));
        Assert.Equal(0.03m, sources[2].Parameters.Calculations.Single(p => p.Step == 1).BDensityValue);
        Assert.Equal(("Kodak paper", "Printer 1", "site"), (sources[0].ControlStripName, sources[0].EquipmentName, sources[0].SiteName));
        Assert.Equal(sources.Values.Select(p => p.ResultSourceId), (await data.GetEquipmentChartInfo(equipment)).Records.Values.Select(p => p.ResultSourceId));
    }

    [Fact]
    public async Task ProcessResultsGiveOnePanelPerStepWithTheWindowAndItsHiddenNeighbours()
    {
        var (data, equipment) = await EquipmentWithReadingsAsync();
        var sources = await data.GetResultsSourcesDictAsync(equipment);

        var panels = new ChartData().GetProcessResults(sources, 2, 2);

        Assert.Equal(["Dmin", "LD", "HD-LD", "Dmax"], panels.Select(p => p.ParameterName));
        var dmin = panels[0];
        Assert.Equal((-0.03, 0.05), (dmin.DataLimits.LowerAction, dmin.DataLimits.UpperControl));
        Assert.Equal([1, 2, 3, 4], dmin.Datavalues.Select(p => p.ChartDateTime.Day));
        // Days 2 and 3 fall inside the window and are shown, while days 1 and 4 are its hidden
        // neighbours.
        Assert.Equal([true, false, false, true], dmin.Datavalues.Select(p => p.Hidden));
        Assert.Equal(("A1", "day 2"), (dmin.Datavalues[1].Code, dmin.Datavalues[1].Comment));
        Assert.Equal([("Red", 0.03), ("Green", 0.02), ("Blue", 0.02)], dmin.Datavalues[1].PlotDatas.Select(p => (p.Name, p.Value)));
        // Aim values come from Readings(1.00m), whose step 1 is 2.00 in every colour.
        Assert.Equal([2.0, 2.0, 2.0], dmin.DataAims!.AimValue.Select(p => p.Value));
        // No result was saved for the second step, and the second panel's point has no plot
        // values.
        Assert.Empty(panels[1].Datavalues[1].PlotDatas);
        // With 9 in place of the first 2, no panels come back.
        Assert.Empty(new ChartData().GetProcessResults(sources, 9, 2));
    }

    [Fact]
    public async Task TheChartWindowLoadsTheLastPointsIntoTheChartItDraws()
    {
        var (data, equipment) = await EquipmentWithReadingsAsync();
        var chart = new PhotoLabQc.Chart.ChartViewData(data, new ChartData()) { EquipmentId = equipment, LabName = "Lab one", DataPoints = 3 };

        Assert.True(await chart.LoadData());

        Assert.Equal(("Printer 1", "Kodak paper", "Lab one Printer 1"), (chart.ChartData.EqName, chart.ChartData.CsName, chart.ChartData.Title));
        Assert.Equal(4, chart.ChartData.ParameterDatas.Count);
        // With DataPoints set to 3, the last three of the four readings are shown and only the
        // oldest is hidden.
        Assert.Equal([true, false, false, false], chart.ChartData.ParameterDatas[0].Datavalues.Select(p => p.Hidden));
        chart.EquipmentId = Guid.NewGuid();
        // An equipment id that is not in the file makes LoadData report false.
        Assert.False(await chart.LoadData());
    }
}
