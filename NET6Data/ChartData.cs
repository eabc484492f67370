/*
 * Builds chart panels from an equipment's numbered results. There is one panel per result step of
 * the newest shown result's control strip, each with that strip's limits, the step's aim and one
 * point per result in the window. Codes and comments come from the stored results sources in a
 * single query.
 */
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.EntityFrameworkCore;

namespace NET6Data;

/// <summary>
/// Turns an equipment's stored results into one chart panel per control-strip result step.
/// </summary>
public class ChartData : IChartData
{
    /// <summary>
    /// Takes the count results up to the one keyed last, oldest first, with the results just before
    /// and after that window as hidden points; each panel carries its step's limits and the aim of
    /// the newest result shown.
    /// </summary>
    public List<ParameterData> GetProcessResults(Dictionary<int, ResultsSourceData> resultsSources, int last, int count)
    {
        // For last 20 and count 10, first is 11, so the window takes keys 10 to 21 and shows 11 to
        // 20; keys 10 and 21, where present, become hidden neighbours.
        var first = last - count + 1;
        var window = resultsSources.Where(p => p.Key >= first - 1 && p.Key <= last + 1).OrderBy(p => p.Key).ToList();
        var shown = window.Where(p => p.Key >= first && p.Key <= last).Select(p => p.Value).ToList();
        // When no key falls in the shown range there are no panels, even if neighbours exist.
        if (shown.Count == 0)
            return [];
        var newest = shown.Last();
        var ids = window.Select(p => p.Value.ResultSourceId).ToList();

        using var entities = Data.GetEntity();
        var sources = entities.ResultsSources.Where(p => ids.Contains(p.Id))
            .Select(p => new { p.Id, p.Comment, p.AimsSource!.Code }).ToDictionary(p => p.Id);
        // Aims and steps follow the newest shown result only, so older points from another strip
        // are still drawn in these panels.
        var aims = entities.Aims.Where(p => p.AimsSourceId == newest.DataID).ToList();
        var parameterDatas = new List<ParameterData>();
        foreach (var step in entities.ControlStripResults.Where(p => p.ControlStripId == newest.ControlStripID).OrderBy(p => p.DisplayOrder).ToList())
        {
            var parameterData = new ParameterData { ParameterName = step.Parameter ?? string.Empty, DecimalPlaces = 2 };
            Data.GetLimits(entities, parameterData, newest.ControlStripID, step.Step);
            var aim = aims.FirstOrDefault(p => p.Step == step.Step);
            if (aim != null)
                parameterData.DataAims = new Aims { AimValue = PlotDatas(new DensityReading(aim.Blue, aim.Green, aim.Red, aim.Density)) };
            foreach (var (key, source) in window)
            {
                // A result missing from the store gets an empty code and no comment.
                sources.TryGetValue(source.ResultSourceId, out var stored);
                // A result with no calculation for this step still gets a point, with no plotted
                // values.
                var calculation = source.Parameters.Calculations.FirstOrDefault(p => p.Step == step.Step);
                parameterData.Datavalues.Add(new DataValue
                {
                    ChartDateTime = source.Date,
                    Code = stored?.Code ?? string.Empty,
                    Comment = stored?.Comment,
                    Hidden = source.Hidden || key < first || key > last,
                    ResultsId = source.ResultSourceId,
                    PlotDatas = calculation == null ? [] : PlotDatas(calculation)
                });
            }
            parameterDatas.Add(parameterData);
        }
        return parameterDatas;
    }

    private static List<PlotData> PlotDatas(DensityReading reading)
    {
        var values = new (string name, decimal? value)[]
        {
            ("Red", reading.RDensityValue), ("Green", reading.GDensityValue), ("Blue", reading.BDensityValue), ("Density", reading.DDensityValue)
        };
        // Channels without a value are dropped, so a point holds zero to four values, in red,
        // green, blue, density order.
        return values.Where(p => p.value != null).Select(p => new PlotData { Name = p.name, Value = (double)p.value! }).ToList();
    }
}
