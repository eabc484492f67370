/*
 * Exercises Data's work for sites, labs, equipment, aims, adjustments, readings, correction
 * factors, clean-up and restore, each test on a fresh temp data file. LabWithEquipmentAndAimAsync
 * builds the setup that the chart, equipment and server tests also start from: one site, one lab,
 * one paper equipment and one aim assigned to it. Readings makes stepped density lists whose
 * values are easy to trace in the asserts.
 */
using DataValues.Observables;
using NET6Data;

namespace PhotolabQC.Tests;

/// <summary>
/// The data layer's jobs on a temp data file, through Data as the program uses it.
/// </summary>
public class DataTests
{
    /// <summary>
    /// A fixed site id lets tests compare it with what the data file and the server return.
    /// </summary>
    internal static readonly Guid Site = Guid.Parse("11111111-2222-3333-4444-555555555555");

    /// <summary>
    /// Each step uses what the step before made: the lab is tied to the site and the equipment to
    /// the lab. The aim's id is read back after saving because SaveAim returns only a flag.
    /// </summary>
    internal static async Task<(Data data, Guid lab, Guid equipment, Guid aim)> LabWithEquipmentAndAimAsync()
    {
        var data = await TempData.NewDataAsync();
        await data.AddOrUpdateSiteDetailAsync(Site, "site", "key");
        var lab = (await data.AddUpdateLabdetailsAsync(Guid.NewGuid(), Site, "L1", "Lab one", "Ann", "a@lab", "Street 1")).Value;
        Assert.True((await data.AddNewEquipmentAsync(lab, TempData.Paper, "Printer 1", "P", "Printer 1", "")).ok);
        // The equipment id is looked up by name in the entity context, since the add call's result
        // is checked only for ok.
        var equipment = Data.GetEntity().Equipments.Single(p => p.Name == "Printer 1").Id;
        // The three lists are the aim, reference strip and offset readings, as the asserts in
        // AnAimIsSavedWithReferenceStripAndCorrectionFactors read them back.
        Assert.True(await data.SaveAim(Site, "Aim A", "A1", "", TempData.Paper, null, null, null, null,
            Readings(1.00m), Readings(0.90m), Readings(0.05m)));
        var aim = (await data.GetCsAimsAsync(TempData.Paper)).Single().Id;
        Assert.True(await data.AssignEquipmentAimId(equipment, aim));
        return (data, lab, equipment, aim);
    }

    /// <summary>
    /// Step s gets value + s in red, green and blue and no D, so Readings(1.00m) gives 2.00, 3.00,
    /// 4.00 and 5.00.
    /// </summary>
    internal static List<DensityReading> Readings(decimal value, short steps = 4) =>
        Enumerable.Range(1, steps).Select(s => new DensityReading(value + s, value + s, value + s, null) { Step = (short)s }).ToList();

    [Fact]
    public async Task SiteUpsertKeepsOneRow()
    {
        var data = await TempData.NewDataAsync();
        Assert.Equal(Site, await data.AddOrUpdateSiteDetailAsync(Site, "first", "k1"));
        // A second call with the same id updates the one row in place.
        Assert.Equal(Site, await data.AddOrUpdateSiteDetailAsync(Site, "second", "k2"));
        var site = Assert.Single(Data.GetEntity().SiteDetails.ToList());
        Assert.Equal(("second", "k2"), (site.Name, site.Key));
    }

    [Fact]
    public async Task LabsAreAddedEditedListedAndDeleted()
    {
        var data = await TempData.NewDataAsync();
        await data.AddOrUpdateSiteDetailAsync(Site, "site", "key");
        var id = Guid.NewGuid();
        Assert.Equal(id, await data.AddUpdateLabdetailsAsync(id, Site, "L1", "Lab one", "Ann", "a@lab", "Street 1"));
        // The same id is passed again, so this edits the lab rather than adding another.
        await data.AddUpdateLabdetailsAsync(id, Site, "L1", "Lab two", "Bob", "b@lab", "Street 2");

        var lab = Assert.Single(await data.GetLabsAsync(10));
        Assert.Equal(("Lab two", "b@lab", Site), (lab.Name, lab.Email, lab.SiteId));
        Assert.Equal("Bob", (await data.GetLabAsync(id)).Contact);
        Assert.True(await data.DeleteLabAsync(id));
        Assert.Empty(await data.GetLabsAsync(10));
    }

    [Fact]
    public async Task EquipmentIsAddedRenamedGivenAnAimAndDeleted()
    {
        var (data, lab, equipment, aim) = await LabWithEquipmentAndAimAsync();
        Assert.True((await data.AddNewEquipmentAsync(lab, TempData.Reversal, "Film 1", "R", "Film 1", "")).ok);

        // Renaming onto another equipment's name is refused.
        Assert.False((await data.RenameEquipment(equipment, "Film 1")).ok);
        Assert.True((await data.RenameEquipment(equipment, "Printer 2")).ok);
        var details = await data.GetEquipmentDetailsAsync(equipment);
        Assert.Equal(("Printer 2", aim, TempData.Paper), (details.Name, details.AimId, details.ControlstripId));
        Assert.True(await data.DeleteEquipment(equipment));
        // Only Film 1 remains after the delete.
        Assert.Single(Data.GetEntity().Equipments.ToList());
    }

    [Fact]
    public async Task AnAimIsSavedWithReferenceStripAndCorrectionFactors()
    {
        var (data, _, _, aim) = await LabWithEquipmentAndAimAsync();

        var details = await data.GetAimAsync(aim);
        Assert.Equal(("Aim A", "A1", "P"), (details.Aim, details.Code, details.NPR));
        // 2.00 is step 1 of Readings(1.00m), 1.90 is step 1 of Readings(0.90m) and 4.05 is step 4
        // of Readings(0.05m).
        Assert.Equal(2.00m, data.GetAimResult(aim)[0].RDensityValue);
        Assert.Equal(1.90m, (await data.GetReferenceStripResultAsync(details.RefStripSourceID!.Value))[0].GDensityValue);
        Assert.Equal(4.05m, (await data.GetReferenceOffsetResultAsync(details.RefOffsetSourceID!.Value))[3].BDensityValue);
    }

    [Fact]
    public async Task AdjustmentsAreSavedReadBackAndDeleted()
    {
        var data = await TempData.NewDataAsync();
        var id = Guid.NewGuid();
        // Two steps of 0.01 + s become settings, giving red values of 1.01 and 2.01.
        var values = Readings(0.01m, 2).Select(p => new DensitySettingValue(p.Step, p.RDensityValue, p.GDensityValue, p.BDensityValue, null)).ToList();

        Assert.True(await data.SaveAdjusts(id, TempData.Paper, "Adjust", "", values));
        Assert.Equal("Adjust", (await data.AdjustmentNamesAsync(TempData.Paper))[id]);
        Assert.Equal([1.01m, 2.01m], (await data.AdjustmentValues(id)).Select(p => p.RDensityValue));
        Assert.True(await data.DeleteAdjust(id));
        Assert.Empty(await data.AdjustmentValues(id));
    }

    [Fact]
    public async Task AReadingIsSavedWithItsStatusReloadedForEditAndDeleted()
    {
        var (data, _, equipment, aim) = await LabWithEquipmentAndAimAsync();
        var inputs = Readings(0.5m);
        var calculations = Readings(0.6m);

        // Saves a reading that differs only in step 1's blue result, then returns the newest
        // source's id by DateEntered.
        Guid Save(decimal step1Result)
        {
            List<DensityReading> results = [new(0.01m, 0.01m, step1Result, null) { Step = 1 }, new(0.01m, 0.01m, 0.01m, null) { Step = 2 }];
            Assert.True(data.SaveHistoryResult(null, aim, equipment, DateTime.Now, DateTime.Now, "note", inputs, calculations, results));
            return Data.GetEntity().ResultsSources.OrderByDescending(p => p.DateEntered).First().Id;
        }

        var ok = Save(0.03m);
        var action = Save(0.04m);
        var control = Save(-0.051m);
        var statuses = Data.GetEntity().ResultsSources.ToDictionary(p => p.Id, p => p.Status);
        // As that value moves from 0.03 to 0.04 to -0.051, the saved status byte moves from 1 to 2
        // to 3.
        Assert.Equal([(byte)1, (byte)2, (byte)3], new[] { statuses[ok], statuses[action], statuses[control] });

        var (values, comment) = await data.EditInputValues(ok);
        // Editing brings back the inputs (1.5 = 0.5 + 1) with the comment, then the calculations
        // (1.6 = 0.6 + 1).
        Assert.Equal(("note", 1.5m), (comment, values.Single(p => p.Step == 1).RDensityValue));
        Assert.Equal(1.6m, (await data.EditCalcValuesAsync(ok)).Single(p => p.Step == 1).RDensityValue);
        Assert.Equal(0.03m, data.EditCalcResultValues(ok).Single(p => p.Step == 1).RDensityValue);
        Assert.True(await data.DeleteResult(ok));
        Assert.Empty(data.EditCalcResultValues(ok));
    }

    [Fact]
    public async Task OldResultsAndUnusedAimsAreFoundAndDeleted()
    {
        var (data, _, equipment, aim) = await LabWithEquipmentAndAimAsync();
        // This reading is dated 2020, so only it falls before the 2021 cut-off.
        Assert.True(data.SaveHistoryResult(null, aim, equipment, new DateTime(2020, 1, 1), DateTime.Now, "", Readings(1), Readings(1), Readings(0)));
        // Aim B is saved with no offsets and is never assigned, and FindOldAims reports it rather
        // than the assigned Aim A.
        Assert.True(await data.SaveAim(Site, "Aim B", "B1", "", TempData.Paper, null, null, null, null, Readings(1), Readings(1), null));

        var old = Assert.Single(await data.FindOldResults(new DateTime(2021, 1, 1)));
        Assert.Equal(("Lab one", "Printer 1", "Aim A"), (old.LabName, old.EquipmentName, old.Aim));
        // Both delete calls return the ids they removed.
        Assert.Equal([old.Id], await data.DeleteResultsAsync([old.Id]));
        var unused = Assert.Single(await data.FindOldAims());
        Assert.Equal("Aim B", unused.Aim);
        Assert.Equal([unused.Id], await data.DeleteAimsAsync([unused.Id]));
        Assert.Single(await data.GetCsAimsAsync(TempData.Paper));
    }

    [Fact]
    public async Task CorrectionFactorsAreDeletedUnlessAnAimUsesThem()
    {
        var (data, _, equipment, aim) = await LabWithEquipmentAndAimAsync();
        var used = (await data.GetAimAsync(aim)).RefOffsetSourceID!.Value;
        var free = Guid.NewGuid();
        var variant = Guid.Parse("e9db04a0-6a71-5ef4-89f7-aaf5a3defcc7");
        Assert.True(await data.SaveFactors(free, TempData.Paper, "F2", variant, [new DensitySettingValue(1, 0.1m, 0.1m, 0.1m, null)]));
        Assert.Equal([0.1m], (await data.CorrectionFactorsVariantValues(variant)).Select(p => p.RDensityValue));

        // The factors that Aim A uses list that aim, while the new set lists none and can be
        // deleted.
        Assert.Equal(["Aim A"], await data.GetCorrFactorsAimsAsync(used));
        Assert.Empty(await data.GetCorrFactorsAimsAsync(free));
        Assert.True(await data.DeleteFactors(free));
        Assert.Empty(await data.CorrectionFactorsValues(free));
        // Only the aim's own factor set is left for the paper strip.
        Assert.Single(await data.CorrectionFactorsNamesAsync(TempData.Paper));
        // No reading has been saved for this equipment, so there is no last date.
        Assert.Null(await data.GetLastDateAsync(equipment));
    }

    [Fact]
    public async Task ARestoreReplacesRowsThatStillSitInTheWal()
    {
        var data = await TempData.NewDataAsync();
        await data.AddOrUpdateSiteDetailAsync(Site, "site", "key");
        // Pooled connections are closed before the file is copied, so the backup is taken with the
        // site row written and no pooled connection holding the file.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        var backup = DataManager.DataFile + ".QCdb";
        File.Copy(DataManager.DataFile, backup);
        await data.AddUpdateLabdetailsAsync(Guid.NewGuid(), Site, "L1", "Lab one", "Ann", "a@lab", "Street 1");

        Assert.True(data.RestoreBackup(backup));

        // The lab added after the copy is gone, while the site written before it stays.
        Assert.Empty(await data.GetLabsAsync(10));
        Assert.Single(Data.GetEntity().SiteDetails.ToList());
    }
}
