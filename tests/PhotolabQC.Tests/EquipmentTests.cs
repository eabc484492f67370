/*
 * Checks that the equipment view data's assign command, with ClearAim set, takes the aim off an
 * equipment and keeps its control strip.
 */
using CommunityToolkit.Mvvm.Input;
using DataValues.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using PhotoLabQc.Equipment;

namespace PhotolabQC.Tests;

/// <summary>
/// The equipment window's view data, on a temp data file.
/// </summary>
public class EquipmentTests
{
    [Fact]
    public async Task ClearAimTakesTheAimOffTheEquipment()
    {
        var (data, _, equipment, _) = await DataTests.LabWithEquipmentAndAimAsync();
        // The test's Data is registered as IData in the shared service provider before the view
        // data is created.
        CommonValues.ServiceHelper.Services = new ServiceCollection().AddLogging().AddSingleton<IData>(data).BuildServiceProvider();
        var view = new EquipmentViewData { SelectedEquipmentDetails = await data.GetEquipmentDetailsAsync(equipment), ClearAim = true };

        await ((IAsyncRelayCommand)view.AssignCommand).ExecuteAsync(null);

        var details = await data.GetEquipmentDetailsAsync(equipment);
        Assert.Equal((null, TempData.Paper), (details.AimId, details.ControlstripId));
    }
}
