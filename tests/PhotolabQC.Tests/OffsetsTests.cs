using DataValues.Interfaces;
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
        var data = await TempData.NewDataAsync();
        CommonValues.ServiceHelper.Services = new ServiceCollection().AddLogging().AddSingleton<IData>(data).BuildServiceProvider();
        var strips = new ControlStripsViewData();
        var offsets = new OffsetsViewData { controlStripsViewData = strips };
        strips.SelectedControlStripItem = (await data.ControlStripsAsync()).Single(p => p.Id == TempData.Paper);
        for (int i = 0; i < 500 && !offsets.AddCommand.CanExecute(null); i++) await Task.Delay(10);

        await ((CommunityToolkit.Mvvm.Input.IAsyncRelayCommand)offsets.AddCommand).ExecuteAsync(null);
        var saveEnabled = false;
        offsets.SaveCommand.CanExecuteChanged += (_, _) => saveEnabled = offsets.SaveCommand.CanExecute(null);
        foreach (var value in offsets.AdjustmentValues)
            value.RDensity = value.GDensity = value.BDensity = value.DDensity = "0.01";

        Assert.NotEmpty(offsets.AdjustmentValues);
        Assert.True(saveEnabled);
    }
}
