using DataTransfer6;
using Microsoft.Extensions.DependencyInjection;
using NET6Data;
using Upgrade;

namespace PhotolabQC.Tests;

/// <summary>
/// The program's server calls against the stand-in in stubs/QcApi.
/// </summary>
public class QcServerTests(QcApiServer server) : IClassFixture<QcApiServer>
{
    [Fact]
    public async Task AControlStripUpdateBringsTheServedDefinitionsIn()
    {
        var data = await TempData.NewDataAsync();
        CommonValues.ServiceHelper.Services = new ServiceCollection().AddLogging().BuildServiceProvider();
        var load = new LoadCsData();

        var downloaded = await load.GetDownloaded();
        var film = downloaded.controlStrips!.Single(p => p.NPR == "N");
        // Marking the film strip hidden keeps it out of the data file on the first update.
        film.Hidden = 1;
        Assert.True((await load.UpdateCsData(downloaded, DataManager.DataFile)).Item1);
        Assert.DoesNotContain(await data.ControlStripsAsync(), p => p.Id == film.Id);
        film.Hidden = 0;
        // Once unhidden, the same download adds the film strip with its limits and formulas.
        var (ok, _) = await load.UpdateCsData(downloaded, DataManager.DataFile);

        Assert.True(ok);
        var strips = await data.ControlStripsAsync();
        Assert.Equal(["Agfa C-41 film", "Fuji CR-56/E-6", "Kodak paper"], strips.Select(p => p.Name).Order());
        Assert.Equal(4, data.GetLimits(film.Id).Count);
        Assert.Equal("R3-R2", (await data.ControlCalcsAsync(film.Id)).Single(p => p.Step == 3).Red);
        // The paper strip still has a single variant, and its description comes through as an
        // empty string.
        Assert.Single(await data.VariantsAsync(TempData.Paper));
        Assert.Equal("", strips.Single(p => p.Id == TempData.Paper).Description);
    }

    [Fact]
    public async Task UploadsReachTheServerAndAreReadBack()
    {
        var (data, lab, equipment, aim) = await DataTests.LabWithEquipmentAndAimAsync();
        Assert.True(data.SaveHistoryResult(null, aim, equipment, DateTime.Now, DateTime.Now, "", DataTests.Readings(1), DataTests.Readings(1), DataTests.Readings(0)));
        var export = new ExportData();
        using var exchange = new DataExchange();

        // Before any upload the server knows nothing of the lab.
        Assert.Null((await exchange.GetResultsData(lab)).LabId);
        Assert.Equal(1, await exchange.PostLabDetail(await export.GetLabDetail(lab)));
        Assert.Equal(1, await exchange.PostEquipments(await export.GetEquipmentsTransfers([equipment])));
        Assert.Equal(1, await exchange.PostAimsSources(await export.GetAimsSourceTransfers([aim])));
        // Posting the same aim source twice still reports 1.
        Assert.Equal(1, await exchange.PostAimsSources(await export.GetAimsSourceTransfers([aim])));
        // Four aim rows come back, one per step of the aim's readings.
        Assert.Equal(4, await exchange.PostAims(await export.GetAimsTransfers([aim])));
        var sources = Data.GetEntity().ResultsSources.Select(p => p.Id).ToList();
        // The server returns the ids of the result sources it accepted.
        Assert.Equal(sources, await exchange.PostResultsSources(await export.GetResultsSourceTransfer(sources)));
        // Four calculation rows come back for the one saved reading.
        Assert.Equal(4, await exchange.PostCalculations(await export.GetCalculationsTransfer(sources)));

        var results = await exchange.GetResultsData(lab);
        Assert.Equal((lab, "Lab one", DataTests.Site), (results.LabId, results.LabName, results.SiteId));
        Assert.Equal([equipment], results.EquipmentIds);
        Assert.Equal(sources, results.ResultsSourceIds);
        Assert.Equal([aim], (await exchange.GetAimsData(DataTests.Site)).AimsSourceIds);
    }

    [Fact]
    public async Task TheLicenceCheckIsRefused()
    {
        // An empty licence request comes back disabled and with a message.
        var result = await new LicenseRegister().License6Check(new Transfer.License6bTransfer());

        Assert.False(result.Enabled);
        Assert.False(string.IsNullOrEmpty(result.Message));
    }
}
