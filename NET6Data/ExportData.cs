/*
 * Reads quality-control data through an Entity Framework context and maps the rows into Transfer
 * objects for export. It also stamps DateSent on rows once they have gone out. Each public method
 * opens its own context with Data.GetEntity() and disposes it before returning, so tracked
 * entities never carry over between calls; the only shared state is the SendDataAfter cutoff fixed
 * when the object is built. The ID-list methods GetNewResults, GetNewAims,
 * GetResultsTransfer(Guid) and GetAimsTransfer return keys that the ID-based getters and the
 * DateSent setters accept. Updates either go through SaveEntityAsync, which logs the error and
 * returns false, or call SaveChangesAsync directly and let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace NET6Data

{
    public class ExportData
    {
        /// <summary>
        /// Cutoff set once in the constructor and read only by
        /// GetResultsSourceTransfer(List&lt;Guid&gt;). It does not move while the instance lives:
        /// an instance built and used two months later still excludes only results older than
        /// fourteen months from that later use.
        /// </summary>
        DateTime SendDataAfter;
        public ExportData()
        {
            // Local time, one year back. AddYears on 29 February lands on 28 February of the
            // previous year.
            SendDataAfter = DateTime.Now.AddYears(-1);
        }

        /// <summary>
        /// Copies an AimsSource into its transfer form. DateSent comes from the dt argument rather
        /// than the entity, so the transfer carries whatever send time the caller chooses, even
        /// when the stored row has none.
        /// </summary>
        private Transfer.AimsSourceTransfer GetAimsSourceTransfer(AimsSource p, DateTime dt)
        {
            return new Transfer.AimsSourceTransfer
            {
                Id = p.Id,
                DateTime = p.DateTime,
                RefStripsSourceId = p.RefStripsSourceId,
                DateSent = dt,
                Aim = p.Aim,
                RefOffsetsSourceId = p.RefOffsetsSourceId,
                ControlStripId = p.ControlStripId,
                ControlStripVariantId = p.ControlStripVariantId,
                SiteDetailId = p.SiteDetailId,
                Code = p.Code,
                AdjustmentSourceId = p.AdjustmentSourceId,
                Comment = p.Comment,
                ExpiryDate = p.ExpiryDate
            };
        }

        /// <summary>
        /// Builds a map from lab Id to SiteDetailId. With a labId it holds at most the matching
        /// lab, and it is empty for an unknown id; with null it holds every lab. GetNewResults
        /// takes one of these pairs as its argument.
        /// </summary>
        public async Task<Dictionary<Guid, Guid>> GetLabDetailsIdSiteIds(Guid? labId)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                if (labId != null)
                {
                    // ToDictionaryAsync runs the filter in the database and builds the dictionary
                    // from the returned rows.
                    return await qcDataEntities.LabDetails.Where(p => p.Id == labId).ToDictionaryAsync(p => p.Id, p => p.SiteDetailId);
                }
                else
                {
                    var labDictionary = new Dictionary<Guid, Guid>();
                    // The whole LabDetails table is loaded before the loop. Dictionary.Add throws
                    // if the same Id appears twice, whereas an indexer assignment would overwrite.
                    foreach (var p in await qcDataEntities.LabDetails.ToListAsync())
                    {
                        labDictionary.Add(p.Id, p.SiteDetailId);
                    };
                    return labDictionary;
                }
            }
        }

        /// <summary>
        /// Returns null when no lab has this Id, because FirstOrDefaultAsync yields null and
        /// GetLabDetailTransfer passes null through.
        /// </summary>
        public async Task<Transfer.LabDetailTransfer> GetLabDetail(Guid labId)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var labDetail = await qcDataEntities.LabDetails.Where(p => p.Id == labId).FirstOrDefaultAsync();
                return GetLabDetailTransfer(labDetail);
            }
        }

        /// <summary>
        /// List form of the lab mapping. Unlike GetLabDetailTransfer it does not set AgentId or
        /// Fax, so those keep the Transfer type's defaults.
        /// </summary>
        private List<Transfer.LabDetailTransfer> GetLabDetailsTransfer(List<LabDetail> labDetails)
        {
            return labDetails.Select(p => new Transfer.LabDetailTransfer
            {
                ContactName = p.ContactName,
                DateSent = p.DateSent,
                DateTime = p.DateTime,
                Email = p.Email,
                expiryDate = p.expiryDate,
                GetAllData = p.GetAllData,
                Id = p.Id,
                LabAddress = p.LabAddress,
                LabName = p.LabName,
                LabId = p.LabId,
                SiteDetailId = p.SiteDetailId,
                LabGroupId = p.LabGroupId,
                licenseType = p.licenseType,
                regCode = p.regCode,
                regSender = p.regSender,
                Phone = p.Phone,
                Response = p.Response
            }).ToList();
        }


        /// <summary>
        /// A null lab maps to null, which lets GetLabDetail hand a FirstOrDefault result straight
        /// in. AgentId is set to null and Fax to an empty string explicitly, since neither is
        /// copied from the entity.
        /// </summary>
        private Transfer.LabDetailTransfer GetLabDetailTransfer(LabDetail labDetail)
        {
            if (labDetail == null)
                return null;
            return new Transfer.LabDetailTransfer
            {
                ContactName = labDetail.ContactName,
                DateSent = labDetail.DateSent,
                DateTime = labDetail.DateTime,
                Email = labDetail.Email,
                expiryDate = labDetail.expiryDate,
                GetAllData = labDetail.GetAllData,
                Id = labDetail.Id,
                LabAddress = labDetail.LabAddress,
                LabName = labDetail.LabName,
                LabId = labDetail.LabId,
                SiteDetailId = labDetail.SiteDetailId,
                LabGroupId = labDetail.LabGroupId,
                licenseType = labDetail.licenseType,
                regCode = labDetail.regCode,
                regSender = labDetail.regSender,
                Phone = labDetail.Phone,
                Response = labDetail.Response,
                AgentId = null,
                Fax = string.Empty
            };

        }

        /// <summary>
        /// Runs synchronously with no filter. Because the projection sits inside the IQueryable
        /// Select, EF reads only the listed columns, and the same pattern holds for the list
        /// getters that follow.
        /// </summary>
        public List<Transfer.ControlStripTransfer> GetControlStripsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return qcDataEntities.ControlStrips.Select(p => new Transfer.ControlStripTransfer
                {
                    Id = p.Id,
                    Aim = p.Aim,
                    Category = p.Category,
                    Description = p.Description,
                    Hidden = p.Hidden,
                    Index = p.Index,
                    Instructions = p.Instructions,
                    Manufacturer = p.Manufacturer,
                    Name = p.Name,
                    NPR = p.NPR,
                    Reference = p.Reference,
                    ReversOffsets = p.ReversOffsets
                }).ToList();
            }
        }

        public List<Transfer.ControlStripVariantTransfer> GetControlStripVariantsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return qcDataEntities.ControlStripVariants.Select(p => new Transfer.ControlStripVariantTransfer
                {
                    Id = p.Id,
                    ControlStripId = p.ControlStripId,
                    Sort = p.Sort,
                    Index = p.Index,
                    Name = p.Name
                }).ToList();
            }
        }

        public List<Transfer.ControlStripStepTransfer> GetControlStripStepsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return qcDataEntities.ControlStripSteps.Select(p => new Transfer.ControlStripStepTransfer
                {
                    Id = p.Id,
                    ControlStripId = p.ControlStripId,
                    NPR = p.NPR,
                    ProcessStep = p.ProcessStep,
                    StepName = p.StepName,
                    ProcessName = p.ProcessName
                }).ToList();
            }
        }

        public List<Transfer.ControlStripInputTransfer> GetControlStripInputsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                // Step is cast to byte to fit the transfer's field type; the remaining values are
                // copied unchanged.
                return qcDataEntities.ControlStripInputs.Select(p => new Transfer.ControlStripInputTransfer
                {
                    Id = p.Id,
                    ControlStripId = p.ControlStripId,
                    Blue = p.Blue,
                    Green = p.Green,
                    Red = p.Red,
                    Density = p.Density,
                    Value = p.Value,
                    DisplayOrder = p.DisplayOrder,
                    Step = (byte)p.Step,
                    StepName = p.StepName
                }).ToList();
            }
        }

        public List<Transfer.ControlStripResultTransfer> GetControlStripResultsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return qcDataEntities.ControlStripResults.Select(p => new Transfer.ControlStripResultTransfer
                {
                    Id = p.Id,
                    ControlStripId = p.ControlStripId,
                    Blue = p.Blue,
                    Green = p.Green,
                    Red = p.Red,
                    Density = p.Density,
                    Value = p.Value,
                    DisplayOrder = p.DisplayOrder,
                    Step = p.Step,
                    Parameter = p.Parameter
                }).ToList();
            }
        }

        public List<Transfer.ControlStripLimitTransfer> GetControlStripLimitsList()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                // The casts to double? give the transfer nullable doubles whatever numeric type
                // the entity stores. A null limit stays null after the cast.
                return qcDataEntities.ControlStripLimits.Select(p => new Transfer.ControlStripLimitTransfer
                {
                    Id = p.Id,
                    ControlStripId = p.ControlStripId,
                    Step = (byte)p.Step,
                    LAction = (double?)p.LAction,
                    LControl = (double?)p.LControl,
                    UAction = (double?)p.UAction,
                    UControl = (double?)p.UControl,
                    SpreadLimit = (double?)p.SpreadLimit
                }).ToList();
            }
        }

        /// <summary>
        /// Synchronous read of every site row, mapping only Id, Name, DateTime and Key.
        /// </summary>
        public List<Transfer.SiteDetailTransfer> GetSiteDetailTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return qcDataEntities.SiteDetails.Select(p => new Transfer.SiteDetailTransfer
                {
                    Id = p.Id,
                    Name = p.Name,
                    DateTime = p.DateTime,
                    Key = p.Key
                }).ToList();
            }
        }

        /// <summary>
        /// Async counterpart of the list getters: the projection runs in the database and
        /// ToListAsync awaits the rows before the context is disposed.
        /// </summary>
        public async Task<List<Transfer.RefStripsSourceTransfer>> GetRefStripsSourceTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.RefStripsSources.Select(p => new Transfer.RefStripsSourceTransfer
                {
                    Id = p.Id,
                    DateTime = p.DateTime,
                    ControlStripId = p.ControlStripId,
                    DensitometerId = p.DensitometerId,
                    Code = p.Code,
                    Average = p.Average
                }).ToListAsync();
            }
        }

        public async Task<List<Transfer.RefOffsetsSourceTransfer>> GetRefOffsetsSourceTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.RefOffsetsSources.Select(p => new Transfer.RefOffsetsSourceTransfer
                {
                    Id = p.Id,
                    DateTime = p.DateTime,
                    ControlStripId = p.ControlStripId,
                    ControlStripVariantId = p.ControlStripVariantId,
                    Code = p.Code
                }).ToListAsync();
            }
        }
        public async Task<List<Transfer.ReferenceOffsetTransfer>> GetReferenceOffsetTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                // The four colour and density values are widened to double? the same way the limit
                // values are.
                return await qcDataEntities.ReferenceOffsets.Select(p => new Transfer.ReferenceOffsetTransfer
                {
                    Id = p.Id,
                    RefOffsetsSourceId = p.RefOffsetsSourceId,
                    Step = p.Step,
                    Red = (double?)p.Red,
                    Green = (double?)p.Green,
                    Blue = (double?)p.Blue,
                    Density = (double?)p.Density
                }).ToListAsync();
            }
        }

        public async Task<List<Transfer.ReferenceStripTransfer>> GetReferenceStripTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.ReferenceStrips.Select(p => new Transfer.ReferenceStripTransfer
                {
                    Id = p.Id,
                    RefStripsSourceId = p.RefStripsSourceId,
                    Step = p.Step,
                    Red = p.Red,
                    Green = p.Green,
                    Blue = p.Blue,
                    Density = p.Density
                }).ToListAsync();
            }
        }
        public async Task<List<Transfer.AdjustmentSourceTransfer>> GetAdjustmentSourceTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.AdjustmentSources.Select(p => new Transfer.AdjustmentSourceTransfer
                {
                    Id = p.Id,
                    DateTime = p.DateTime,
                    ControlStripId = p.ControlStripId,
                    Description = p.Description,
                    AdjustName = p.AdjustName
                }).ToListAsync();
            }
        }

        public async Task<List<Transfer.AdjustmentFactorTransfer>> GetAdjustmentFactorTransfers()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.AdjustmentFactors.Select(p => new Transfer.AdjustmentFactorTransfer
                {
                    Id = p.Id,
                    Step = p.Step,
                    Red = (double?)p.Red,
                    Green = (double?)p.Green,
                    Blue = (double?)p.Blue,
                    Density = (double?)p.Density,
                    AdjustmentSourceId = p.AdjustmentSourceId
                }).ToListAsync();
            }
        }

        /// <summary>
        /// Loads every Aim row, then filters in memory by AimsSourceId, so the cost grows with
        /// table size times id count: 1000 aims against 50 ids means up to 50,000 comparisons. An
        /// empty id list gives an empty result, and a null list throws as soon as one row exists.
        /// </summary>
        public async Task<IList<Transfer.AimTransfer>> GetAimsTransfers(IList<Guid> missingAimsIds)
        {
            // Rows are appended in database read order, not in the order of missingAimsIds.
            IList<Transfer.AimTransfer> aimTransfers = new List<Transfer.AimTransfer>();
            using (var qcDataEntities = Data.GetEntity())
            {
                var aims = await qcDataEntities.Aims.ToListAsync();
                foreach (var aim in aims)
                {
                    if (missingAimsIds.Contains(aim.AimsSourceId))
                    {
                        aimTransfers.Add(new Transfer.AimTransfer
                        {
                            Id = aim.Id,
                            AimsSourceId = aim.AimsSourceId,
                            Step = aim.Step,
                            Red = (double?)aim.Red,
                            Green = (double?)aim.Green,
                            Blue = (double?)aim.Blue,
                            Density = (double?)aim.Density,
                            Chemistry = (double?)aim.Density
                        });
                    }
                }
                return aimTransfers;
            }
        }
        public async Task<List<Transfer.AimsSourceTransfer>> GetAimsSourceTransfers(bool allData, DateTime dt)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                // When allData is true, every aims source is read; otherwise only those never
                // stamped with DateSent. Nothing is written back, so reading with a dt does not
                // mark rows as sent.
                var aimsSources = allData ?
                    await qcDataEntities.AimsSources.ToListAsync() :
                    await qcDataEntities.AimsSources.Where(p => !p.DateSent.HasValue).ToListAsync();

                // When no rows match, a fresh empty list is returned, so callers never receive
                // null.
                if (aimsSources.Any())
                {
                    return aimsSources.Select(p => GetAimsSourceTransfer(p, dt)).ToList();
                }
                return new List<Transfer.AimsSourceTransfer>();
            }
        }

        /// <summary>
        /// Issues one database query per id. Ids with no row are skipped, so the result can be
        /// shorter than the input, and a repeated id yields a repeated transfer. DateSent on each
        /// transfer is the local time at the moment it is mapped, so entries in one call can differ
        /// slightly.
        /// </summary>
        public async Task<List<Transfer.AimsSourceTransfer>> GetAimsSourceTransfers(List<Guid> aimsSourceIDs)
        {
            List<Transfer.AimsSourceTransfer> aimsSources = new List<Transfer.AimsSourceTransfer>();
            using (var qcDataEntities = Data.GetEntity())
            {
                foreach (var aimsSourceID in aimsSourceIDs)
                {
                    var aimsSource = await qcDataEntities.AimsSources.FirstOrDefaultAsync(p => p.Id == aimsSourceID);
                    if (aimsSource != null)
                    {
                        aimsSources.Add(GetAimsSourceTransfer(aimsSource, DateTime.Now));
                    }
                }
                return aimsSources;
            }
        }
        /// <summary>
        /// Loads every AimsSource as a tracked entity and sets DateSent on those whose Id is
        /// listed. Ids with no row are ignored. SaveChanges writes only the changed entities. The
        /// method returns false if saving fails.
        /// </summary>
        public async Task<bool> SetAimsDateSent(IList<Guid> missingAimsIds, DateTime dt)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var aims = await qcDataEntities.AimsSources.ToListAsync();
                foreach (var aim in aims)
                {
                    if (missingAimsIds.Contains(aim.Id))
                    {
                        aim.DateSent = dt;
                    }
                }
                return await SaveEntityAsync(qcDataEntities);
            }
        }

        /// <summary>
        /// Runs one synchronous lookup per id and stamps dt on each row it finds. Missing ids are
        /// skipped. It returns SaveEntityAsync's result, so a save error becomes false rather than
        /// an exception.
        /// </summary>
        public async Task<bool> SetResultsDateSent(IList<Guid> resultsSourceIds, DateTime dt)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                foreach (var id in resultsSourceIds)
                {
                    var resultsSource = qcDataEntities.ResultsSources.FirstOrDefault(p => p.Id == id);
                    if (resultsSource != null)
                    {
                        resultsSource.DateSent = dt;
                    }
                }
                return await SaveEntityAsync(qcDataEntities);
            }
        }

        /// <summary>
        /// CallerMemberName fills caller with the calling method's name, for example
        /// SetAimsDateSent, so the log entry shows which update failed. Any exception is caught and
        /// reported as false.
        /// </summary>
        private async Task<bool> SaveEntityAsync(QCDataEntities qcDataEntities, [System.Runtime.CompilerServices.CallerMemberName] string caller = null)
        {
            try
            {
                await qcDataEntities.SaveChangesAsync();
                return true;
            }
            catch (Exception e)
            {
                // If the service provider or the logger is not registered, the null-conditional
                // calls skip logging, and false is still returned.
                CommonValues.ServiceHelper.Services?.GetService<ILogger<ExportData>>()?.LogError(e, "Error saving entity {caller}", caller);
                return false;
            }
        }

        /// <summary>
        /// Runs one projected query per id. An id with no equipment still adds a null entry, so the
        /// output list matches the input in length and order.
        /// </summary>
        public async Task<List<Transfer.EquipmentTransfer>> GetEquipmentsTransfers(List<Guid> eqIds)
        {
            List<Transfer.EquipmentTransfer> eqs = new List<Transfer.EquipmentTransfer>();
            using (var qcDataEntities = Data.GetEntity())
            {
                foreach (var eqId in eqIds)
                {

                    // The projection runs in the database, so only the mapped columns of the
                    // single match are read.
                    var equipment = await qcDataEntities.Equipments.Where(p => p.Id == eqId)
                        .Select(p => new Transfer.EquipmentTransfer
                        {
                            Id = p.Id,
                            AimsSourceId = p.AimsSourceId,
                            Name = p.Name,
                            ControlStripId = p.ControlStripId,
                            LabDetailId = p.LabDetailId,
                            NPR = p.NPR,
                            Model = p.Model,
                            Process = p.Process
                        }).FirstOrDefaultAsync();
                    eqs.Add(equipment);
                }
                return eqs;
            }
        }

        /// <summary>
        /// Enumerating the DbSet loads and tracks every lab, and each one receives the same
        /// dateSent, not just the labs whose data went out. Failure to save comes back as false.
        /// </summary>
        public async Task<bool> UpdateLabDetailsDateSent(DateTime dateSent)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                foreach (var labDetail in qcDataEntities.LabDetails)
                {
                    labDetail.DateSent = dateSent;
                }
                return await SaveEntityAsync(qcDataEntities);
            }
        }

        /// <summary>
        /// Treats SiteDetails as a single-row table. It takes the first row, or creates one with a
        /// new Guid and the current time if the table is empty, then overwrites Name and Key. With
        /// no ordering, which row comes first when several exist is up to the database. Save errors
        /// propagate because SaveChangesAsync is awaited directly.
        /// </summary>
        public async Task<Guid> UpdateSiteDetails(string userName, string key)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var siteDetail = await qcDataEntities.SiteDetails.FirstOrDefaultAsync();
                if (siteDetail == null)
                {
                    siteDetail = new SiteDetail();
                    siteDetail.Id = Guid.NewGuid();
                    siteDetail.DateTime = DateTime.Now;
                    qcDataEntities.SiteDetails.Add(siteDetail);
                }
                siteDetail.Name = userName;
                siteDetail.Key = key;
                await qcDataEntities.SaveChangesAsync();
                return siteDetail.Id;
            }
        }

        /// <summary>
        /// Returns Guid.Empty, the default Guid, when no site row exists.
        /// </summary>
        public async Task<Guid> GetSiteDetailsId()
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                return await qcDataEntities.SiteDetails.Select(p => p.Id).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// await using disposes the context asynchronously. Each id is looked up on its own, and
        /// rows that are missing or dated on or before SendDataAfter are dropped. For example, a
        /// result from thirteen months before construction is left out.
        /// </summary>
        public async Task<IList<Transfer.ResultsSourceTransfer>> GetResultsSourceTransfer(List<Guid> resultsSourceIds)
        {
            await using (var qcDataEntities = Data.GetEntity())
            {
                List<ResultsSource> results = new List<ResultsSource>();
                foreach (var resultsSourceId in resultsSourceIds)
                {
                    var resultsSource = await qcDataEntities.ResultsSources
                        .Where(p => p.Id == resultsSourceId && p.DateTime > SendDataAfter)
                        .FirstOrDefaultAsync();
                    if (resultsSource != null)
                    {
                        results.Add(resultsSource);
                    }
                }
                return GetResultsSourceTransfer(results);
            }
        }

        /// <summary>
        /// idList.Contains inside the query becomes an SQL IN over ResultsSourceId, so all
        /// calculation rows for the listed result sources come back in one query. An empty list
        /// returns an empty result.
        /// </summary>
        public async Task<IList<Transfer.CalculationTransfer>> GetCalculationsTransfer(IList<Guid> idList)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var calculations = await qcDataEntities.Calculations.Where(p => idList.Contains(p.ResultsSourceId)).ToListAsync();
                if (calculations.Any())
                {
                    return GetCalculationsTransfer(calculations);
                }
                return new List<Transfer.CalculationTransfer>();
            }
        }
        /// <summary>
        /// Copies each Calculation's colour (C) and density (D) fields into a CalculationTransfer,
        /// keeping the ResultsSourceId link.
        /// </summary>
        private List<Transfer.CalculationTransfer> GetCalculationsTransfer(IList<Calculation> results)
        {
            return results.Select(p => new Transfer.CalculationTransfer
            {
                Id = p.Id,
                ResultsSourceId = p.ResultsSourceId,
                Step = p.Step,
                CRed = p.CRed,
                CGreen = p.CGreen,
                CBlue = p.CBlue,
                CDensity = p.CDensity,
                DRed = p.DRed,
                DGreen = p.DGreen,
                DBlue = p.DBlue,
                DDensity = p.DDensity
            }).ToList();
        }

        /// <summary>
        /// Collects the lab's name and DateSent, the Ids of every equipment attached to the lab,
        /// and the lab's site Id into one object.
        /// </summary>
        public async Task<Transfer.ResultsDataTransfer> GetResultsTransfer(Guid labId)
        {
            Transfer.ResultsDataTransfer resultsData = new Transfer.ResultsDataTransfer();
            using (var qcDataEntities = Data.GetEntity())
            {
                var lab = await qcDataEntities.LabDetails.Where(p => p.Id == labId).FirstOrDefaultAsync();
                resultsData.LabName = lab.LabName;
                resultsData.DateSent = lab.DateSent;
                // Equipment is matched by LabDetailId, so this lists every device of the lab,
                // whether or not it has unsent results.
                resultsData.EquipmentIds = await qcDataEntities.Equipments.Where(p => p.LabDetailId == labId).Select(p => p.Id).ToListAsync();
                // SiteId comes from a second query on the same lab rather than from lab.
                resultsData.SiteId = await qcDataEntities.LabDetails.Where(p => p.Id == labId).Select(p => p.SiteDetailId).FirstOrDefaultAsync();
                return resultsData;
            }
        }

        /// <summary>
        /// Assigns siteId to every aims source that has no site yet and returns the number of rows
        /// SaveChangesAsync reports as written. Zero means nothing was unassigned.
        /// </summary>
        public async Task<int> UpdateBlankAims(Guid siteId)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var aims = qcDataEntities.AimsSources.Where(p => p.SiteDetailId == null);
                foreach (var aim in aims)
                {
                    aim.SiteDetailId = siteId;
                }
                return await qcDataEntities.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Returns siteId together with the Ids of every aims source assigned to that site, sent or
        /// not.
        /// </summary>
        public async Task<Transfer.AimsDataTransfer> GetAimsTransfer(Guid siteId)
        {
            Transfer.AimsDataTransfer aimsData = new Transfer.AimsDataTransfer();
            using (var qcDataEntities = Data.GetEntity())
            {
                aimsData.SiteId = siteId;
                aimsData.AimsSourceIds = await qcDataEntities.AimsSources.Where(p => siteId != null && p.SiteDetailId == siteId).Select(p => p.Id).ToListAsync();
                return aimsData;
            }
        }

        /// <summary>
        /// The pair's Key is matched against the equipment's LabDetailId and its Value against the
        /// aims' SiteDetailId, which is the Id-to-site pairing that GetLabDetailsIdSiteIds
        /// produces.
        /// </summary>
        public async Task<NewResults> GetNewResults(KeyValuePair<Guid, Guid> labId)
        {
            // This cutoff is taken per call, independently of SendDataAfter.
            DateTime dt = DateTime.Now.AddYears(-1);
            using (var qcDataEntities = Data.GetEntity())
            {
                NewResults newResults = new NewResults();
                // Results must belong to equipment of this lab, have no DateSent and be newer than
                // dt. Aims below are limited only by site and DateSent, with no age limit.
                newResults.ResultIds = await qcDataEntities.ResultsSources.Where(p => p.Equipment.LabDetailId == labId.Key && p.DateSent == null && p.DateTime > dt).Select(p => p.Id).ToListAsync();
                newResults.AimIds = await qcDataEntities.AimsSources.Where(p => p.SiteDetailId == labId.Value && p.DateSent == null).Select(p => p.Id).ToListAsync();
                return newResults;
            }
        }

        /// <summary>
        /// Stamps dateTime on each listed result source that exists and skips the rest. Unlike
        /// SetResultsDateSent it returns nothing, and save errors propagate to the caller.
        /// </summary>
        public async Task ResetSent(IList<Guid> resultSourceIds, DateTime dateTime)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                foreach (var resultId in resultSourceIds)
                {
                    var result = qcDataEntities.ResultsSources.FirstOrDefault(p => p.Id == resultId);
                    if (result != null)
                    {
                        result.DateSent = dateTime;
                    }
                }
                await qcDataEntities.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Fills only AimIds, the unsent aims sources of the site; ResultIds keeps whatever default
        /// NewResults gives it.
        /// </summary>
        public async Task<NewResults> GetNewAims(Guid siteId)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                NewResults newResults = new NewResults();
                newResults.AimIds = await qcDataEntities.AimsSources.Where(p => p.SiteDetailId == siteId && p.DateSent == null).Select(p => p.Id).ToListAsync();
                return newResults;
            }
        }

        /// <summary>
        /// Fetches every Result row belonging to the listed sources in one IN query. It returns an
        /// empty list when there are none.
        /// </summary>
        public async Task<IList<Transfer.ResultTransfer>> GetResultsTransfer(IList<Guid> idList)
        {
            using (var qcDataEntities = Data.GetEntity())
            {
                var results = await qcDataEntities.Results.Where(p => idList.Contains(p.ResultsSourceId)).ToListAsync();
                if (results.Any())
                {
                    return GetResultsTransfer(results);
                }
                return new List<Transfer.ResultTransfer>();
            }
        }

        /// <summary>
        /// Copies each ResultsSource into a transfer, keeping the stored DateSent, unlike the aims
        /// mapping, which takes a caller-supplied time.
        /// </summary>
        private IList<Transfer.ResultsSourceTransfer> GetResultsSourceTransfer(IList<ResultsSource> results)
        {
            return results.Select(p => new Transfer.ResultsSourceTransfer
            {
                Id = p.Id,
                AimsSourceId = p.AimsSourceId,
                DateTime = p.DateTime,
                DateSent = p.DateSent,
                Comment = p.Comment,
                Hidden = p.Hidden,
                DateEntered = p.DateEntered,
                Diagnostic = p.Diagnostic,
                EquipmentId = p.EquipmentId,
                Score = p.Score,
                Status = p.Status
            }).ToList();
        }
        /// <summary>
        /// Maps measured colour and density values per step into ResultTransfer, keyed to the
        /// owning ResultsSourceId.
        /// </summary>
        private List<Transfer.ResultTransfer> GetResultsTransfer(IList<Result> results)
        {
            return results.Select(p => new Transfer.ResultTransfer
            {
                Id = p.Id,
                Step = p.Step,
                RRed = p.RRed,
                RGreen = p.RGreen,
                RBlue = p.RBlue,
                RDensity = p.RDensity,
                ResultsSourceId = p.ResultsSourceId
            }).ToList();
        }
        /// <summary>
        /// Builds new Calculation entity objects, not transfers, copying every field. The copies
        /// are not attached to any context.
        /// </summary>
        private List<Calculation> GetCalculations(IList<Calculation> results)
        {
            return results.Select(p => new Calculation
            {
                Id = p.Id,
                Step = p.Step,
                CRed = p.CRed,
                CGreen = p.CGreen,
                CBlue = p.CBlue,
                CDensity = p.CDensity,
                DRed = p.DRed,
                DGreen = p.DGreen,
                DBlue = p.DBlue,
                DDensity = p.DDensity,
                ResultsSourceId = p.ResultsSourceId
            }).ToList();
        }

    }

}
