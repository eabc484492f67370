/*
 * Drives OffsetsViewData through a linked ControlStripsViewData on a fresh data file. Choosing a
 * strip loads the offsets screen in the background, so the tests poll for up to five seconds (500
 * tries of 10 ms) for the state they need before acting.
 */
using CommunityToolkit.Mvvm.Input;
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.Extensions.DependencyInjection;
using PhotoLabQc.Aims;

namespace PhotolabQC.Tests;

/// <summary>
/// The offsets screen's view data, on a temp data file.
/// </summary>
public class OffsetsTests
{
    [Fact]
    public async Task ANewAdjustmentEnablesSaveOnceItsValuesAreTyped()
    {
        var (_, _, offsets) = await OffsetsOnPaperAsync();

        await ((IAsyncRelayCommand)offsets.AddCommand).ExecuteAsync(null);
        var saveEnabled = false;
        // Records whether Save can run each time its state changes while the typed values arrive.
        offsets.SaveCommand.CanExecuteChanged += (_, _) => saveEnabled = offsets.SaveCommand.CanExecute(null);
        foreach (var value in offsets.AdjustmentValues)
            value.RDensity = value.GDensity = value.BDensity = value.DDensity = "0.01";

        Assert.NotEmpty(offsets.AdjustmentValues);
        Assert.True(saveEnabled);
    }

    [Fact]
    public async Task ASelectedOffsetIsDroppedWhenAnotherStripIsChosen()
    {
        var (data, strips, offsets) = await OffsetsOnPaperAsync();
        var id = Guid.NewGuid();
        Assert.True(await data.SaveAdjusts(id, TempData.Paper, "Adjust", "", DataTests.Readings(0.01m).Select(p => new DensitySettingValue(p.Step, p.RDensityValue, p.GDensityValue, p.BDensityValue, null)).ToList()));
        // Clearing and then reselecting the paper strip makes the screen reload its adjustment
        // names, which now include the one just saved.
        strips.SelectedControlStripItem = null;
        strips.SelectedControlStripItem = (await data.ControlStripsAsync()).Single(p => p.Id == TempData.Paper);
        for (int i = 0; i < 500 && !offsets.AdjustNames.ContainsKey(id); i++) await Task.Delay(10);

        await ((IAsyncRelayCommand<object>)offsets.OnSelectedAdjustCommand).ExecuteAsync(new KeyValuePair<Guid, string>(id, "Adjust"));
        Assert.True(offsets.DeleteCommand.CanExecute(null));
        // Switching to the reversal strip, once its process type R shows, leaves no adjustment
        // selected and nothing to delete.
        strips.SelectedControlStripItem = (await data.ControlStripsAsync()).Single(p => p.Id == TempData.Reversal);
        for (int i = 0; i < 500 && offsets.ProcessType != "R"; i++) await Task.Delay(10);

        Assert.Null(offsets.SelectedAdjust);
        Assert.False(offsets.DeleteCommand.CanExecute(null));
    }

    private static async Task<(NET6Data.Data, ControlStripsViewData, OffsetsViewData)> OffsetsOnPaperAsync()
    {
        var data = await TempData.NewDataAsync();
        CommonValues.ServiceHelper.Services = new ServiceCollection().AddLogging().AddSingleton<IData>(data).BuildServiceProvider();
        var strips = new ControlStripsViewData();
        // The offsets screen follows whatever strip this view data has selected.
        var offsets = new OffsetsViewData { controlStripsViewData = strips };
        strips.SelectedControlStripItem = (await data.ControlStripsAsync()).Single(p => p.Id == TempData.Paper);
        // The helper returns once Add can run, and the tests take this to mean the paper strip has
        // loaded.
        for (int i = 0; i < 500 && !offsets.AddCommand.CanExecute(null); i++) await Task.Delay(10);
        return (data, strips, offsets);
    }
}
