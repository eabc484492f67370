/*
 * Reads and writes sites, labs, aims, control strips and reference offsets through the
 * QCDataEntities context opened on DataManager.DataFile, and copies that file for backup and
 * restore. Most methods open a fresh context, query or change tracked rows, and dispose the
 * context before returning, so no entity state is kept between calls. Writes go through
 * SaveEntityAsync, whose bool result is returned as a success flag or turned into a null id. Site
 * registration also assigns aims and labs that have no site to the registered site within the same
 * save. Backup and restore clear the SQLite connection pools before copying the whole data file.
 */
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Windows;

namespace NET6Data
{
    public partial class Data: IData
    {
        /// <summary>
        /// Used here to record exceptions from backup copy and restore.
        /// </summary>
        private ILogger _logger;
        /// <summary>
        /// Stores the typed logger; nothing else is set, so every data method works from
        /// DataManager.DataFile.
        /// </summary>
        public Data(ILogger<Data> logger) 
        {
            _logger = logger;
        }

        /// <summary>
        /// Upserts a site by id: an existing row gets the new key and name, otherwise a row is
        /// created with the caller's id. Returns siteId when the save succeeds and null when it
        /// fails.
        /// </summary>
        public async Task<Guid?> AddOrUpdateSiteDetailAsync(Guid siteId, string name, string key)
        {
            using (var qcEntities = new QCDataEntities(DataManager.DataFile))
            {
                var siteDetail = await qcEntities.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteId);

                if (siteDetail == null)
                {
                    // DateTime is set only on creation, so updating an existing site keeps its
                    // original time.
                    siteDetail = new SiteDetail() { Id = siteId, DateTime = DateTime.Now };

                    qcEntities.SiteDetails.Add(siteDetail);

                }

                // Key and Name are applied on both paths; the context tracks the loaded row, so no
                // explicit update call is needed.
                siteDetail.Key = key;
                siteDetail.Name = name;

                return await SaveEntityAsync(qcEntities, nameof(AddOrUpdateSiteDetailAsync)) ? siteDetail.Id : null;
            }
        }


        /// <summary>
        /// Looks a site up by its new name, then by its previous name, and creates one only if
        /// neither matches. For example, previousName "A" and name "B" with a stored row "A"
        /// renames that row to "B" and keeps its Id.
        /// </summary>
        public async Task<(bool Success, Guid siteId)> AddRegistration(string name, string previousName, string key)
        {
            using (var qcEntities = new QCDataEntities(DataManager.DataFile))
            {
                var siteDetail = await qcEntities.SiteDetails.FirstOrDefaultAsync(p => p.Name == name);

                if (siteDetail == null)
                {
                    // Fallback for a rename; when name equals previousName this repeats the same
                    // lookup.
                    siteDetail = await qcEntities.SiteDetails.FirstOrDefaultAsync(p => p.Name == previousName);
                }

                if (siteDetail == null)
                {
                    // Unlike AddOrUpdateSiteDetailAsync, the id is generated here rather than
                    // supplied by the caller.
                    siteDetail = new SiteDetail();
                    siteDetail.Id = Guid.NewGuid();
                    siteDetail.Name = name;
                    siteDetail.DateTime = DateTime.Now;
                    qcEntities.SiteDetails.Add(siteDetail);
                }

                siteDetail.Key = key;
                siteDetail.Name = name;

                // Runs before the save so the reassigned aims and labs are written by the same
                // save call as the site.
                UpdateSiteIds(qcEntities, siteDetail.Id);

                // The Id is returned even when the save fails, so callers must check Success
                // first.
                return (await SaveEntityAsync(qcEntities, nameof(AddRegistration)), siteDetail.Id);
            }
        }

        /// <summary>
        /// Assigns siteId to aims whose SiteDetailId is null or Guid.Empty and to labs whose
        /// SiteDetailId is Guid.Empty. Rows are only changed in the tracked context; they are
        /// persisted when the caller saves.
        /// </summary>
        private static void UpdateSiteIds(QCDataEntities qcEntities, Guid siteId)
        {
            foreach (var aims in qcEntities.AimsSources.Where(p => p.SiteDetailId == null || p.SiteDetailId == Guid.Empty))
            {
                aims.SiteDetailId = siteId;
            }

            foreach (var lab in qcEntities.LabDetails.Where(p => p.SiteDetailId == Guid.Empty))
            {
                lab.SiteDetailId = siteId;
            }
        }



        #region Static Methods


        /// <summary>
        /// Each call creates a new context; the caller owns it and must dispose it, as the methods
        /// below do in their finally blocks.
        /// </summary>
        public static QCDataEntities GetEntity()
        {
            return new QCDataEntities(DataManager.DataFile);
        }

        #endregion

        /// <summary>
        /// Get the user site 
        /// </summary>
        public async Task<Guid?> GetSiteId(string userName)
        {
            // Returns null when no site has that name; if several share it, the first row the
            // query yields is used.
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var site = await qcDataEntities.SiteDetails.Where(p => p.Name == userName).FirstOrDefaultAsync();
                return site?.Id;
            }
        }

        /// <summary>
        /// Returns null when the user declines to overwrite an existing backup, true after a
        /// successful copy, and false when the copy throws. The MessageBox is modal, so this blocks
        /// until the user answers.
        /// </summary>
        public bool? CopyBackup(string backupFile)
        {
            // Stays false when the target does not exist, so a file created there in the meantime
            // makes File.Copy throw and the method return false.
            bool overWrite = false;
            if (File.Exists(backupFile))
            {
                var ans = MessageBox.Show("Backup file already exists. Overwrite?", "Confirm", MessageBoxButton.YesNo);
                if (ans == MessageBoxResult.Yes)
                {
                    overWrite = true;
                }
                else
                {
                    return null;
                }
            }

            try
            {
                // Pooled connections hold recent rows in the -wal file; closing them writes those rows
                // into the data file first.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Copy(DataManager.DataFile, backupFile, overWrite);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, @"Error occurred while copying backup file.");
                return false;
            }

        }

        /// <summary>
        /// Returns false without logging when the backup file is missing; otherwise the data file
        /// is replaced, and contexts opened afterwards read the restored content.
        /// </summary>
        public bool RestoreBackup(string backupFile)
        {
            if (!File.Exists(backupFile))
            {
                return false;
            }

            try
            {
                // Pooled connections hold recent rows in the -wal file; closing them writes those rows
                // into the data file first.
                Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
                File.Copy(backupFile, DataManager.DataFile, true);
                return true;
            }
            catch (Exception e)
            {
                _logger.LogError(e, @"Error occurred while restoring backup file.");
                return false;
            }
        }


        /// <summary>
        /// Returns the id of the first lab found and the total equipment count across all labs, not
        /// only that lab. With no labs it returns (null, 0) without counting equipment.
        /// </summary>
        public async Task<(Guid? labId, int equipmentCount)> GetLabCountAsync()
        {
            var qcDataEntities = GetEntity();

            try
            {
                var lab = await qcDataEntities.LabDetails.FirstOrDefaultAsync();
                if (lab == null)
                {
                    return (null, 0);
                }

                var equips = await qcDataEntities.Equipments.CountAsync();
                return (lab?.Id, equips);
            }
            finally
            {
                if (qcDataEntities != null)
                {
                    // The finally block disposes the context on both return paths and when a query
                    // throws.
                    await qcDataEntities.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Equipment is counted only when at least one lab exists, so 0 labs and 5 equipment rows
        /// gives (0, 0).
        /// </summary>
        public async Task<(int labCount, int equipmentCount)> GetLabCountEqAsync()
        {
            var qcDataEntities = GetEntity();

            try
            {
                var labs = await qcDataEntities.LabDetails.CountAsync();
                if (labs == 0)
                {
                    return (0, 0);
                }

                var equips = await qcDataEntities.Equipments.CountAsync();
                return (labs, equips);
            }
            finally
            {
                if (qcDataEntities != null)
                {
                    await qcDataEntities.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Returns at most maxLabs labs keyed by Id with the lab name as value; a maxLabs of 0
        /// gives an empty dictionary.
        /// </summary>
        public async Task<Dictionary<Guid, string>> GetLabsDictAsync(int maxLabs)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.LabDetails.Take(maxLabs).ToDictionaryAsync(p => p.Id, p => p.LabName);
            }
        }
        /// <summary>
        /// When no lab matches, the result is the default pair with Guid.Empty and a null name;
        /// SingleOrDefaultAsync throws if more than one row matches.
        /// </summary>
        public async Task<KeyValuePair<Guid, string>> GetLabKeyValueAsync(Guid labId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.LabDetails.Where(p => p.Id == labId).Select(p => new KeyValuePair<Guid, string>(p.Id, p.LabName)).SingleOrDefaultAsync();
            }
        }

        /// <summary>
        /// Never returns null. A missing lab yields LabData with null text fields and a newly
        /// generated Id that matches no stored lab.
        /// </summary>
        public async Task<LabData> GetLabAsync(Guid id)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var lab = await qcDataEntities.LabDetails.FirstOrDefaultAsync(p => p.Id == id);

                return new LabData()
                {
                    Name = lab?.LabName,
                    Id = lab?.Id ?? Guid.NewGuid(),
                    ContactNumber = lab?.Phone,
                    Address = lab?.LabAddress,
                    Contact = lab?.ContactName,
                    Email = lab?.Email
                };
            }
        }

        /// <summary>
        /// Runs synchronously and returns labs whose DateSent is null; ContactNumber is not set by
        /// this projection.
        /// </summary>
        public List<LabData> GetLabsNoDateSent()
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return qcDataEntities.LabDetails.Where(p => p.DateSent == null)
                    .Select(p => new LabData()
                    {
                        Id = p.Id,
                        Name = p.LabName,
                        Address = p.LabAddress,
                        Email = p.Email,
                        Contact = p.ContactName
                    }).ToList();
            }
        }


        /// <summary>
        /// Returns every lab name in the order the query yields them, duplicates included.
        /// </summary>
        public async Task<List<string>> GetLabNamesAsync()
        {
            var qcDataEntities = GetEntity();
            try
            {

                return await qcDataEntities.LabDetails.Select(p => p.LabName).ToListAsync();
            }
            finally
            {
                if (qcDataEntities != null)
                {
                    await qcDataEntities.DisposeAsync();
                }
            }
        }
        /// <summary>
        /// Returns null when no lab has the id; SingleOrDefaultAsync throws if several rows match.
        /// </summary>
        public async Task<string?> GetLabNameAsync(Guid id)
        {
            var qcDataEntities = GetEntity();
            try
            {
                var labData = await qcDataEntities.LabDetails.SingleOrDefaultAsync(p => p.Id == id);

                return labData?.LabName;
            }
            finally
            {
                if (qcDataEntities != null)
                {
                    await qcDataEntities.DisposeAsync();
                }
            }
        }


        /// <summary>
        /// Same upsert as AddOrUpdateSiteDetailAsync but takes key before name and returns only the
        /// save result, so argument order differs between the two.
        /// </summary>
        public async Task<bool> AddUpdateSiteDetails(Guid siteId, string key, string name)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var siteDetail = await qcDataEntities.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteId);

                if (siteDetail == null)
                {
                    siteDetail = new SiteDetail() { Id = siteId, DateTime = DateTime.Now };
                    await qcDataEntities.SiteDetails.AddAsync(siteDetail);
                }

                siteDetail.Key = key;
                siteDetail.Name = name;

                return await SaveEntityAsync(qcDataEntities, nameof(AddUpdateSiteDetails));
            }
        }

        /// <summary>
        /// Upserts a lab by id, overwriting its site, lab id, name, contact, email and address on
        /// both paths. Returns id on a successful save and null otherwise.
        /// </summary>
        public async Task<Guid?> AddUpdateLabdetailsAsync(
               Guid id,
               Guid siteId,
               string labId,
               string labName,
               string contactName,
               string email,
               string labAddress)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var labDetail = qcDataEntities.LabDetails.FirstOrDefault(p => p.Id == id);

                if (labDetail == null)
                {
                    labDetail = new LabDetail { Id = id };

                    qcDataEntities.LabDetails.Add(labDetail);

                }

                labDetail.SiteDetailId = siteId;
                labDetail.LabId = labId;
                labDetail.LabName = labName;
                labDetail.ContactName = contactName;
                labDetail.Email = email;
                labDetail.LabAddress = labAddress;

                return await SaveEntityAsync(qcDataEntities, "AddUpdateLabsAsync") ? id : null;
            }
        }

        /// <summary>
        /// Keys are lab ids and values are group ids; a null value clears the lab's group. Unknown
        /// lab ids are skipped, each entry costs one query, and all changes are written by a single
        /// save at the end.
        /// </summary>
        public async Task<bool> UpdateLabGroupsAsync(Dictionary<Guid, Guid?> checkedItemsDictionary)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                foreach (var kvp in checkedItemsDictionary)
                {
                    var lab = await qcDataEntities.LabDetails.FirstOrDefaultAsync(p => p.Id == kvp.Key);
                    if (lab != null)
                    {
                        lab.LabGroupId = kvp.Value;
                    }

                }

                return await SaveEntityAsync(qcDataEntities, nameof(UpdateLabGroupsAsync));

            }
        }

        /// <summary>
        /// Returns false both when no lab has the id and when the save fails.
        /// </summary>
        public async Task<bool> DeleteLabAsync(Guid id)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var lab = await qcDataEntities.LabDetails.FirstOrDefaultAsync(p => p.Id == id);

                if (lab == null)
                {
                    return false;
                }

                qcDataEntities.LabDetails.Remove(lab);

                if (await SaveEntityAsync(qcDataEntities, nameof(DeleteLabAsync)))
                {
                    return true;
                }
            }

            return false;

        }

        #region Other Methods
        /// <summary>
        /// Returns the control strip id of the result's aim, its equipment's NPR and the result's
        /// time. The Include calls load both related rows so their properties can be read after the
        /// query.
        /// </summary>
        public async Task<(Guid, string, DateTime)> ControlStripIdFromResultAsync(Guid resultId)
        {
            var qcDataEntities = GetEntity();
            try
            {

                var result = await qcDataEntities.ResultsSources
                    .Include(p => p.Equipment)
                    .Include(p => p.AimsSource)
                    .FirstOrDefaultAsync(p => p.Id == resultId);
                if (result == null)
                {
                    // For a missing result the time is the current time, not a stored one, so
                    // Guid.Empty is the value that marks "not found".
                    return (Guid.Empty, "", DateTime.Now);
                }

                return (result.AimsSource.ControlStripId, result.Equipment.NPR, result.DateTime);
            }
            finally
            {
                if (qcDataEntities != null)
                {
                    await qcDataEntities.DisposeAsync();
                }
            }
        }

        /// <summary>
        /// Runs synchronously; gives Guid.Empty when no result matches, since that is the default
        /// Guid.
        /// </summary>
        public Guid AimIdFromResult(Guid resultId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return qcDataEntities.ResultsSources.Where(p => p.Id == resultId).Select(p => p.AimsSource.Id)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// The aim configured in the medium using the sample
        /// </summary>
        public async Task<Guid?> AimAdjustFromResultAsync(Guid resultId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var adId = await qcDataEntities.ResultsSources.Include(p => p.AimsSource)
                    .Where(p => p.Id == resultId)
                    .Select(p => p.AimsSource.Id).FirstOrDefaultAsync();

                // FirstOrDefaultAsync yields Guid.Empty when no result matches, and that case is
                // returned as null.
                if (adId == Guid.Empty)
                {
                    return null;
                }
                else
                {
                    return adId;
                }
            }
        }


        /// <summary>
        /// Returns null when no aim has the id, and also when its adjustment name is null.
        /// </summary>
        public async Task<string?> AdjustNameFromAimAsync(Guid aimId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.AimsSources.Include(p => p.AdjustmentSource)
                    .Where(p => p.Id == aimId).Select(p => p.AdjustmentSource.AdjustName).FirstOrDefaultAsync();
            }
        }


        /// <summary>
        /// A null tuple means the strip was not found; a found strip can still give a tuple with
        /// null members.
        /// </summary>
        public async Task<(string? name, string? npr)?> ControlStripNameAsync(Guid csId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var controlStrip = await qcDataEntities.ControlStrips.FirstOrDefaultAsync(p => p.Id == csId);

                if (controlStrip != null)
                {
                    return (controlStrip.Name, controlStrip.NPR);
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Walks from the aim to its equipment and on to each lab, returning distinct lab names; an
        /// unknown aim gives an empty list.
        /// </summary>
        public async Task<IList<string>> GetLabsUsingAim(Guid aimId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.AimsSources.Where(p => p.Id == aimId)
                    .SelectMany(p => p.Equipments).Select(p => p.LabDetail.LabName).Distinct().ToListAsync();
            }
        }


        /// <summary>
        /// Returns the same task as GetControlStripAimsAsync for the given strip.
        /// </summary>
        public Task<List<AimVariant>> GetAimsUsed(Guid controlStripId) => GetControlStripAimsAsync(controlStripId);


        /// <summary>
        /// Returns the same task as GetControlStripCodesAsync for the given strip.
        /// </summary>
        public Task<List<CodeVariant>> GetCodesUsed(Guid controlStripId) => GetControlStripCodesAsync(controlStripId);


        /// <summary>
        /// Runs synchronously and loads every control strip row to build the list of name and NPR
        /// pairs in query order.
        /// </summary>
        public IList<(string name, string npr)> ControlStripName()
        {
            var csNames = new List<(string name, string npr)>();

            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                foreach (var cs in qcDataEntities.ControlStrips)
                {
                    csNames.Add(new(cs.Name, cs.NPR));
                }

                return csNames;
            }

        }


        /// <summary>
        /// Selects the variants of the strip with this Index, sorted by Sort before building the
        /// dictionary; Dictionary does not promise to keep that order when enumerated.
        /// </summary>
        public async Task<Dictionary<Guid, string>> GetVariantsAsync(int csIndex)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.ControlStripVariants
                    .Where(p => p.ControlStrip.Index == csIndex).OrderBy(p => p.Sort)
                    .ToDictionaryAsync(p => p.Id, p => p.Name);
            }
        }

        /// <summary>
        /// Same as the Index overload but matches the strip by Id.
        /// </summary>
        public async Task<Dictionary<Guid, string>> GetVariantsAsync(Guid csId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.ControlStripVariants
                    .Where(p => p.ControlStrip.Id == csId).OrderBy(p => p.Sort)
                    .ToDictionaryAsync(p => p.Id, p => p.Name);
            }

        }


        /// <summary>
        /// Maps adjustment ids to names for one strip, with no ordering applied.
        /// </summary>
        public async Task<Dictionary<Guid, string>> GetAdjustsAsync(Guid csId)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                return await qcDataEntities.AdjustmentSources
                    .Where(p => p.ControlStrip.Id == csId)
                    .ToDictionaryAsync(p => p.Id, p => p.AdjustName);
            }

        }


        /// <summary>
        /// Upserts the RefOffsetsSource by id, then merges the input values into its offsets by
        /// Step. For example, stored steps 1 and 2 with input steps 2 and 3 update step 2, add step
        /// 3 and leave step 1 as it was; offsets are never removed here.
        /// </summary>
        public async Task<bool> SaveFactors(Guid id, Guid controlStripId, string name, Guid? variantId, IList<DensitySettingValue> inputValues)
        {
            using (var qcDataEntities = new QCDataEntities(DataManager.DataFile))
            {
                var refOffsetsSource = await qcDataEntities.RefOffsetsSources.FirstOrDefaultAsync(p => p.Id == id);

                if (refOffsetsSource == null)
                {
                    refOffsetsSource = new RefOffsetsSource();
                    refOffsetsSource.Id = id;
                    refOffsetsSource.DateTime = DateTime.Now;
                    qcDataEntities.RefOffsetsSources.Add(refOffsetsSource);
                }

                refOffsetsSource.Code = name;
                refOffsetsSource.ControlStripId = controlStripId;
                refOffsetsSource.ControlStripVariantId = variantId;

                // Existing offsets are loaded once, so the step matching below runs in memory.
                var offsetList = await qcDataEntities.ReferenceOffsets.Where(p => p.RefOffsetsSourceId == id).ToListAsync();


                if (offsetList.Any())
                {
                    foreach (var densitySettingValue in inputValues)
                    {
                        // A step that is not yet stored becomes a new row; a stored step has its
                        // blue, green, red and density values replaced.
                        var offset = offsetList.FirstOrDefault(p => p.Step == densitySettingValue.Step);
                        if (offset == null)
                        {
                            qcDataEntities.ReferenceOffsets.Add(OffsetAssign(densitySettingValue, refOffsetsSource.Id));
                        }
                        else
                        {
                            offset.Blue = densitySettingValue.BDensityValue;
                            offset.Green = densitySettingValue.GDensityValue;
                            offset.Red = densitySettingValue.RDensityValue;
                            offset.Density = densitySettingValue.DDensityValue;
                        }


                    }
                }
                else
                {
                    // With no stored offsets every input value is added directly, one row per
                    // value.
                    foreach (var densitySettingValue in inputValues)
                    {
                        qcDataEntities.ReferenceOffsets.Add(OffsetAssign(densitySettingValue, refOffsetsSource.Id));
                    }
                }




                // A single save writes the source row and all added or changed offsets together.
                return await SaveEntityAsync(qcDataEntities, nameof(SaveFactors));
            }
        }

        #endregion
    }
}
