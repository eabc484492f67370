/*
 * Checks that a new data file holds the two stock control strips, each with its values, formulas,
 * limits and variant, whether it is set up by SetupDbData or by DataBackup.NewFile.
 */
using NET6Data;

namespace PhotolabQC.Tests;

public class ControlStripDataTests
{
    [Fact]
    public async Task SetupDbDataFillsANewFileWithBothStripsOnce()
    {
        var data = await TempData.NewDataAsync();

        Assert.Equal(1, await data.SetupDbData(DataManager.DataFile));
        var strips = await data.ControlStripsAsync();
        Assert.Equal(["Fuji CR-56/E-6", "Kodak paper"], strips.Select(p => p.Name).Order());
        foreach (var strip in strips)
        {
            Assert.Equal(4, (await data.ControlValuesAsync(strip.Id)).Count);
            var formulas = await data.ControlCalcsAsync(strip.Id);
            Assert.Equal("R3-R2", formulas.Single(p => p.Step == 3).Red);
            // All four limit rows have control bounds wider than the action bounds on both sides.
            Assert.Equal(4, data.GetLimits(strip.Id).Count(p => p.UControl > p.UAction && p.LControl < p.LAction));
            Assert.Single(await data.VariantsAsync(strip.Id));
        }
    }

    [Fact]
    public async Task NewFileYieldsTheSameStrips()
    {
        var file = TempData.NewFile();
        using (var backup = new DataBackup(file))
            Assert.True(await backup.NewFile());

        DataManager.DataFile = file;
        var data = new Data(Microsoft.Extensions.Logging.Abstractions.NullLogger<Data>.Instance);
        Assert.Equal(["Fuji CR-56/E-6", "Kodak paper"], data.ControlStrips().Select(p => p.Name).Order());
        // SetupDbData still reports 1 on a file that NewFile has already filled.
        Assert.Equal(1, await data.SetupDbData(file));
    }
}
