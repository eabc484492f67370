/*
 * Averages density readings across several input tabs and marks readings that stray from the
 * average. OnAverage takes the step list and entry template from the first tab and gathers each
 * non-average tab's red, green, blue and density readings per step. It averages every channel and
 * step that has readings, flagging those whose spread exceeds 0.02. It returns one new entry per
 * template entry with these averages and brush states, then MarkTabs checks each source tab's
 * cells against that result. GetMedian is a separate sorting helper.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DataTransfer6;
using DataValues.Helper;
using DataValues.Observables;
using PhotoLabQc.Input;

namespace PhotoLabQc.MultiInput;

public static class AverageCalcs
{
    /// <summary>
    /// Tabs flagged IsAverage contribute no readings, so a collection that already holds an Average
    /// tab gives the same result as one without it.
    /// </summary>
    public static IList<DensitySettingValue> OnAverage(IList<UCInputTab> tabItems)
    {
        // Per-channel (step, reading) pairs pooled from all source tabs, with one pair per tab
        // that has a non-null reading at that step.
        var crossRedDensities = new List<Tuple<short, decimal>>();
        var crossGreenDensities = new List<Tuple<short, decimal>>();
        var crossBlueDensities = new List<Tuple<short, decimal>>();
        var crossDenDensities = new List<Tuple<short, decimal>>();

        // Per step, this holds the mean reading and whether the readings' max minus min exceeds
        // 0.02.
        var redDensities = new Dictionary<short, Tuple<decimal, bool>>();
        var greenDensities = new Dictionary<short, Tuple<decimal, bool>>();
        var blueDensities = new Dictionary<short, Tuple<decimal, bool>>();
        var denDensities = new Dictionary<short, Tuple<decimal, bool>>();
        
        var valueCount = 0;
        // First throws InvalidOperationException when tabItems is empty. Steps that appear only in
        // later tabs are ignored, because only this tab's steps are looked up.
        var inputDensitySettings = tabItems.First().InputDensViewData.DensitySettingInputValues;
        var steps = inputDensitySettings.Select(p => p.Step).ToList();

        // Only called inside the Any checks below, so count is never zero.
        decimal GetAverage(IList<decimal> numbers)
        {
            var count = numbers.Count();
            return numbers.Sum() / count;
        }

        foreach (var tab in tabItems)
        {
            if (tab.IsAverage == false)
            {
                valueCount++;
                var inputDensityValues = tab.InputDensViewData.DensitySettingInputValues;

                foreach (var step in steps)
                {
                    // Only the first entry with a matching step is read, and a tab lacking the
                    // step adds nothing for it.
                    var values = inputDensityValues.FirstOrDefault(p => p.Step == step);
                    if (values != null)
                    {
                        if (values.BDensityValue != null)
                        {
                            crossBlueDensities.Add(new Tuple<short, decimal>(step, (decimal)values.BDensityValue));
                        }

                        if (values.GDensityValue != null)
                        {
                            crossGreenDensities.Add(new Tuple<short, decimal>(step, (decimal)values.GDensityValue));
                        }

                        if (values.RDensityValue != null)
                        {
                            crossRedDensities.Add(new Tuple<short, decimal>(step, (decimal)values.RDensityValue));
                        }

                        if (values.DDensityValue != null)
                        {
                            crossDenDensities.Add(new Tuple<short, decimal>(step, (decimal)values.DDensityValue));
                        }
                    }
                    
                }
            }
        }

        // For example, three tabs reading 1.20, 1.23 and 1.21 at one step average 3.64 / 3 =
        // 1.2133.... Their spread is 1.23 - 1.20 = 0.03, which exceeds 0.02, so the flag is true.
        // A spread of exactly 0.02 is not flagged.
        foreach (var step in steps)
        {
            var redValues = crossRedDensities
                .Where(p => p.Item1 == step)
                .Select(p => p.Item2).ToArray();
            if (redValues.Any())
            {
                var average = GetAverage(redValues);
                
                // A step repeated in the first tab's settings makes this Add throw
                // ArgumentException once readings exist for it, because a step can be a key only
                // once.
                redDensities.Add(step, new Tuple<decimal, bool>(average, redValues.Max() - redValues.Min() > 0.02m));
            }

            var greenValues = crossGreenDensities
                .Where(p => p.Item1 == step)
                .Select(p => p.Item2).ToArray();
            if (greenValues.Any())
            {
                var average = GetAverage(greenValues);
                greenDensities.Add(step, new Tuple<decimal, bool>(average, greenValues.Max() - greenValues.Min() > 0.02m));
            }

            var blueValues = crossBlueDensities
                .Where(p => p.Item1 == step)
                .Select(p => p.Item2).ToArray();
            if (blueValues.Any())
            {
                var average = GetAverage(blueValues);
                blueDensities.Add(step, new Tuple<decimal, bool>(average, blueValues.Max() - blueValues.Min() > 0.02m));
            }

            var denValues = crossDenDensities
                .Where(p => p.Item1 == step)
                .Select(p => p.Item2).ToArray();
            if (denValues.Any())
            {
                var average = GetAverage(denValues);
                denDensities.Add(step, new Tuple<decimal, bool>(average, denValues.Max() - denValues.Min() > 0.02m));
            }
        }

        var returnValues = new List<DensitySettingValue>();
        // Results follow the order of the first tab's entries. A channel with no readings at a
        // step keeps what the DensitySettingValue constructor gave it.
        foreach (var value in inputDensitySettings)
        {
            var newDs = new DensitySettingValue(value);
            var step = newDs.Step;
            if (blueDensities.ContainsKey(step))
            {
                newDs.BDensityValue = blueDensities[step].Item1;
                // Alert marks a channel whose source readings spread more than 0.02, and Average
                // marks one whose readings agree.
                if (blueDensities[step].Item2)
                {
                    newDs.BackBrushBlu = BrushStatus.Alert;
                }
                else
                {
                    newDs.BackBrushBlu = BrushStatus.Average;
                }
            }
            
            if (greenDensities.ContainsKey(step))
            {
                newDs.GDensityValue = greenDensities[step].Item1;
                if (greenDensities[step].Item2)
                {
                    newDs.BackBrushGrn = BrushStatus.Alert;
                }
                else
                {
                    newDs.BackBrushGrn = BrushStatus.Average;
                }
            }

            if (redDensities.ContainsKey(step))
            {
                newDs.RDensityValue = redDensities[step].Item1;
                if (redDensities[step].Item2)
                {
                    newDs.BackBrushRed = BrushStatus.Alert;
                }
                else
                {
                    newDs.BackBrushRed = BrushStatus.Average;
                }
            }

            if (denDensities.ContainsKey(step))
            {
                newDs.DDensityValue = denDensities[step].Item1;
                if (denDensities[step].Item2)
                {
                    newDs.BackBrushDen = BrushStatus.Alert;
                }
                else
                {
                    newDs.BackBrushDen = BrushStatus.Average;
                }
            }
            returnValues.Add(newDs);
        }
        
        // This runs after all averages exist, since each source cell is judged against the
        // averaged value for its step.
        MarkTabs(tabItems, returnValues);

        return returnValues;
    }

    /// <summary>
    /// For every averaged step and every source tab, the entry with that step gets each channel's
    /// brush set to Alert or None from GetAlert.
    /// </summary>
    private static void MarkTabs(IList<UCInputTab> tabItems, IList<DensitySettingValue> densities)
    {
        // Null on either side counts as no alert. In the example above, 1.20 and 1.23 differ from
        // 1.2133... by 0.0133... and 0.0167..., both within 0.02. So no source cell is marked,
        // although the averaged cell is Alert.
        bool GetAlert(decimal? reading, decimal? average)
        {
            if (reading == null || average == null)
            {
                return false;
            }

            var difference = reading - average;
            if (Math.Abs((decimal)difference) > 0.02m)
            {
                return true;
            }

            return false;
        }

        foreach (var density in densities)
        {
            var step = density.Step;
            foreach (var tab in tabItems)
            {
                if (tab.IsAverage == false)
                {
                    var input = tab.InputDensViewData.DensitySettingInputValues
                        .FirstOrDefault(p => p.Step == step);
                    if (input != null)
                    {
                        // Cells marked NotRead or Disabled keep that status; any other cell is reset to None
                        // when it is within range, which clears an earlier Alert.
                        if (input.BackBrushRed is not (BrushStatus.NotRead or BrushStatus.Disabled))
                        {
                            if (GetAlert(input.RDensityValue, density.RDensityValue))
                            {
                                input.BackBrushRed = BrushStatus.Alert;
                            }
                            else
                            {
                                input.BackBrushRed = BrushStatus.None;
                            }
                        }

                        if (input.BackBrushGrn is not (BrushStatus.NotRead or BrushStatus.Disabled))
                        {
                            if (GetAlert(input.GDensityValue, density.GDensityValue))
                            {
                                input.BackBrushGrn = BrushStatus.Alert;
                            }
                            else
                            {
                                input.BackBrushGrn = BrushStatus.None;
                            }
                        }

                        if (input.BackBrushBlu is not (BrushStatus.NotRead or BrushStatus.Disabled))
                        {
                            if (GetAlert(input.BDensityValue, density.BDensityValue))
                            {
                                input.BackBrushBlu = BrushStatus.Alert;
                            }
                            else
                            {
                                input.BackBrushBlu = BrushStatus.None;
                            }
                        }

                        if (input.BackBrushDen is not (BrushStatus.NotRead or BrushStatus.Disabled))
                        {

                            if (GetAlert(input.DDensityValue, density.DDensityValue))
                            {
                                input.BackBrushDen = BrushStatus.Alert;
                            }
                            else
                            {
                                input.BackBrushDen = BrushStatus.None;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// OrderBy sorts the numbers without reordering the input list, and the result is the middle
    /// value or the mean of the two middle values. For 3, 1, 2, 5 the sorted array is 1, 2, 3, 5
    /// with middleIndex 2, giving (3 + 2) / 2 = 2.5. For 4, 1, 9 the result is 4. An empty list
    /// throws from ElementAt.
    /// </summary>
    internal static decimal GetMedian(IList<decimal> numbers)
    {
        var count = numbers.Count();
        var middleIndex = numbers.Count() / 2;
        var orderedNumbers = numbers.OrderBy(n => n).ToArray();

        decimal medianValue;
        if (count % 2 == 0)
        {
            medianValue = (orderedNumbers.ElementAt(middleIndex) +
                           orderedNumbers.ElementAt(middleIndex - 1)) / 2;
        }
        else
        {
            medianValue = orderedNumbers.ElementAt(middleIndex);
        }

        return medianValue;

    }
}
