/*
 * Reads and writes quality-control records for control strips, equipment, results and aims through
 * an Entity Framework context. Most public methods get their own context from GetEntity and
 * dispose it before returning, so no tracked entities outlive a call. On the read side it builds
 * the equipment list with each item's latest result and result count, and returns id-to-name
 * lookups and per-step density values. On the write side it stores a result set with its result
 * and calculation rows, saves adjustments and aims, and stamps DateSent, reporting success through
 * SaveEntity or SaveEntityAsync. The private scoring helpers compare colour and density values
 * against per-step control and action limits to get a summed score and a worst status.
 */
using System.Transactions;
using System.Windows;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace NET6Data
{
    /// <summary>
    /// Implementation of the IData where data is accessed through a Entity Framework database
    /// </summary>
    public partial class Data : IData
    {
        /// <summary>
        /// Builds one EquipmentDetails for each equipment row of the lab. For every row it runs two
        /// more queries on the same context, one for the newest result and one for the result
        /// count, so a lab with n machines costs 1 + 2n round trips.
        /// </summary>
        public async Task<IList<EquipmentDetails>> EquipmentListAsync(Guid labId)
        {
            // The context is disposed in the finally block below, so it is released on the normal
            // path and on the error path alike.
            QCDataEntities qcDataEntities = GetEntity();
            try
            {
                var equipmentDetailsList = new List<EquipmentDetails>();
                try
                {

                    // AsNoTracking is used because the rows are only read. The Includes load the
                    // strip, aim source and lab, so their names and aim can be read without
                    // further queries.
                    var query = qcDataEntities.Equipments.AsNoTracking()
                        .Include(p => p.ControlStrip)
                        .Include(p => p.AimsSource)
                        .Include(p => p.LabDetail)
                        .Where(p => p.LabDetailId == labId);

                    foreach (var equipmentDetail in query)
                    {
                        // Type takes the NPR column. ControlStripName falls back to an empty
                        // string when the equipment has no control strip.
                        EquipmentDetails equipmentDetails = new(equipmentDetail.Id, equipmentDetail.ControlStripId, equipmentDetail.AimsSourceId)
                        { LabName = equipmentDetail.LabDetail.LabName, Name = equipmentDetail.Name, Type = equipmentDetail.NPR, ControlStripName = null != equipmentDetail.ControlStrip ? equipmentDetail.ControlStrip.Name : string.Empty };

                        if (null != equipmentDetail.ControlStrip)
                        {
                            equipmentDetails.ControlStripName = equipmentDetail.ControlStrip.Name;
                        }
                        if (null != equipmentDetail.AimsSource)
                        {
                            equipmentDetails.Aim = equipmentDetail.AimsSource.Aim;
                        }
                        else
                        {
                            // Equipment with no aim source gets this placeholder text in place of
                            // an aim value.
                            equipmentDetails.Aim = "(set aim)";
                        }

                        // Sorting by DateTime descending and taking the first row gives the newest
                        // result. FirstOrDefaultAsync gives null when the equipment has no
                        // results.
                        var result = await qcDataEntities.ResultsSources
                            .OrderByDescending(p => p.DateTime)
                            .Where(p => p.EquipmentId == equipmentDetails.Id).FirstOrDefaultAsync();

                        if (null != result)
                        {
                            // A stored DateTime.MinValue is treated as no date and shown as null.
                            // Status is copied from that newest result.
                            equipmentDetails.LastDateTime = result.DateTime == DateTime.MinValue ? null : result.DateTime;
                            equipmentDetails.Status = result.Status;
                        }
                        else
                        {
                            equipmentDetails.LastDateTime = null;
                            // With no results both fields are null, and the count below comes out
                            // as 0.
                            equipmentDetails.Status = null;
                        }

                        // Counts every result of the equipment, not only the newest one.
                        equipmentDetails.Count = await qcDataEntities.ResultsSources.Where(p => p.EquipmentId == equipmentDetails.Id).CountAsync();
                        equipmentDetailsList.Add(equipmentDetails);
                    }

                    return equipmentDetailsList;
                }
                catch (Exception ex)
                {
                    // On any failure the error is logged and shown in a message box. The list is
                    // still returned, holding only the entries added before the failure, which may
                    // be none.
                    _logger.LogError(ex, "Error occurred while fetching equipment data.");
                    MessageBox.Show("Error occurred while fetching equipment data.");
                    return equipmentDetailsList;
                }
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
        /// The cast to DateTime? inside Select is what lets an empty sequence give null instead of
        /// DateTime.MinValue.
        /// </summary>
        public async Task<DateTime?> GetLastDateAsync(Guid eqId)
        {
            using var qcDataEntities = GetEntity();
            // With no results for the equipment this returns null.
            return await qcDataEntities.ResultsSources
                .OrderByDescending(p => p.DateTime)
                .Where(p => p.EquipmentId == eqId)
                .Select(p => (DateTime?)p.DateTime)
                .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Scores each calculation row against the limits that share its Step, using the C-prefixed
        /// colour and density values. Status starts at 1 (Accepted), so rows that break no limit
        /// still give 1, and an empty list gives (1, 0). Example: step 1 blue is above UAction only
        /// (score 1, status 2); step 2 density is below both LAction and LControl (score 3, status
        /// 3); the result is (3, 4).
        /// </summary>
        private static (int status, int score) CalculateStatus(IList<Calculation> results, List<ControlStripLimit> limits)
        {
            int score = 0;
            int status = 1;
            foreach (var result in results)
            {
                short step = result.Step;
                // The score adds up over all steps, while status keeps the worst of them.
                score += CalcScore(limits.Where(p => p.Step == step).ToList(), result.CBlue, result.CGreen, result.CRed, result.CDensity, out int max);
                status = Math.Max(status, max);
            }
            return (status, score);
        }

        /// <summary>
        /// Runs ModifyLimit over each limit and returns the results in the same order as the input.
        /// </summary>
        private static List<ControlStripLimit> ModifyLimits(List<ControlStripLimit> limits)
        {
            var mods = new List<ControlStripLimit>();
            foreach (var limit in limits)
            {
                mods.Add(ModifyLimit(limit));
            }
            return mods;
        }

        /// <summary>
        /// Turn zero limits to null
        /// </summary>
        private static ControlStripLimit ModifyLimit(ControlStripLimit controlStripLimit)
        {
            // All four limits go through the decimal? overload, so any limit equal to 0 becomes
            // null.
            controlStripLimit.UControl = ModifyLimit(controlStripLimit.UControl);
            controlStripLimit.LControl = ModifyLimit(controlStripLimit.LControl);
            controlStripLimit.UAction = ModifyLimit(controlStripLimit.UAction);
            controlStripLimit.LAction = ModifyLimit(controlStripLimit.LAction);

            return controlStripLimit;
        }

        /// <summary>
        /// Turning 0 into null means the limit is never applied, because in C# a comparison of a
        /// decimal with a null decimal? is always false. Example: value 0.4 against UControl 0
        /// would count as exceeded, but against null it does not.
        /// </summary>
        private static decimal? ModifyLimit(decimal? controlStripLimit)
        {
            if (controlStripLimit.HasValue)
            {
                if (controlStripLimit.Value == 0)
                {
                    controlStripLimit = null;
                }
            }
            return controlStripLimit;
        }

        /// <summary>
        /// Calculate status and alert levels
        /// </summary>
        /// <remarks>
        /// status: 
        ///     0 not defined
        ///     1 = Accepted
        ///     2 = Warning
        ///     3 = Exceeded
        /// </remarks>
        private static int CalcScore(List<ControlStripLimit> limits, decimal? blue, decimal? green, decimal? red, decimal? density, out int status)
        {
            // Status and score start at 0, which is what a step with no limits and no values
            // returns.
            status = 0;
            int score = 0;

            // Only the first limit row for the step is read. If the list is empty, all four limits
            // are null, so no comparison can fire and the step scores 0.
            decimal? UControl = limits.Select(p => p.UControl).FirstOrDefault();
            decimal? LControl = limits.Select(p => p.LControl).FirstOrDefault();
            decimal? UAction = limits.Select(p => p.UAction).FirstOrDefault();
            decimal? LAction = limits.Select(p => p.LAction).FirstOrDefault();

            // Blue, green, red and density are each checked against the same four limits. The
            // scores add up and status keeps the highest. Example: blue above UControl and UAction
            // scores 3, and green below LAction scores 1, giving a total of 4 with status 3.
            score += CalcScore(blue, UControl, LControl, UAction, LAction, out int stat);
            status = Math.Max(status, stat);
            score += CalcScore(green, UControl, LControl, UAction, LAction, out stat);
            status = Math.Max(status, stat);
            score += CalcScore(red, UControl, LControl, UAction, LAction, out stat);
            status = Math.Max(status, stat);
            score += CalcScore(density, UControl, LControl, UAction, LAction, out stat);
            status = Math.Max(status, stat);
            return score;
        }

        /// <summary>
        /// Scores one value: 2 for each control limit broken, 1 for each action limit broken. A
        /// value that is within limits, or is null, scores 0 with status 0. If UAction is below
        /// UControl, a value above both scores 2 + 1 = 3 with status 3.
        /// </summary>
        private static int CalcScore(decimal? value, decimal? UControl, decimal? LControl, decimal? UAction, decimal? LAction, out int status)
        {
            status = 0;
            int score = 0;
            if (!value.HasValue)
            {
                return score;
            }

            // A null limit makes this comparison false, so that side is not checked.
            if (value > UControl)
            {
                score += 2;
                status = Math.Max(status, 3);
            }
            if (value > UAction)
            {
                score += 1;
                status = Math.Max(status, 2);
            }
            if (value < LControl)
            {
                score += 2;
                status = Math.Max(status, 3);
            }
            if (value < LAction)
            {
                score += 1;
                status = Math.Max(status, 2);
            }
            return score;
        }

        /// <summary>
        /// Returns false when no results source has the id. Otherwise it sets DateSent and returns
        /// the outcome of the save.
        /// </summary>
        public bool UpdateDateSentResultsSource(Guid id, DateTime dateSent)
        {
            using var qcDataEntities = GetEntity();
            var resultsSource = qcDataEntities.ResultsSources.FirstOrDefault(p => p.Id == id);
            if (resultsSource == null)
            {
                return false;
            }

            resultsSource.DateSent = dateSent;
            return SaveEntity(qcDataEntities, nameof(UpdateDateSentResultsSource));
        }

        /// <summary>
        /// Creates a results source with a fresh id. DateEntered takes the local clock, and the
        /// measurement date comes from the caller. Its result rows and calculation rows carry that
        /// id and are saved together with it in one SaveEntity call.
        /// </summary>
        public bool AddResult(DateTime date, Guid equipmentId, Guid aimssource, List<DensitySettingValue> resultValues, List<DensitySettingValue> inputValues, List<DensitySettingValue> calculationValues)
        {
            using var qcDataEntities = GetEntity();
            ResultsSource resultSet = new();
            resultSet.Id = Guid.NewGuid();
            resultSet.AimsSourceId = aimssource;
            resultSet.DateTime = date;
            resultSet.DateEntered = DateTime.Now;
            resultSet.EquipmentId = equipmentId;

            qcDataEntities.ResultsSources.Add(resultSet);
            qcDataEntities.Results.AddRange(GetResults(resultValues, resultSet.Id));
            qcDataEntities.Calculations.AddRange(GetCalcs(inputValues, calculationValues, resultSet.Id));

            // The method returns true only when SaveEntity succeeds.
            if (!SaveEntity(qcDataEntities, nameof(AddResult)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Makes one Result per density value, copying the blue, green, red and density readings
        /// into the R-prefixed fields. An empty input gives an empty list.
        /// </summary>
        private static List<Result> GetResults(List<DensitySettingValue> densityValues, Guid resultsourceId)
        {
            var results = new List<Result>();

            foreach (var densityValue in densityValues)
            {
                Result result = new();
                results.Add(result);
                result.ResultsSourceId = resultsourceId;
                result.Id = Guid.NewGuid();
                result.Step = densityValue.Step;
                result.RBlue = densityValue.BDensityValue;
                result.RGreen = densityValue.GDensityValue;
                result.RRed = densityValue.RDensityValue;
                result.RDensity = densityValue.DDensityValue;
            }
            return results;
        }

        /// <summary>
        /// Makes one Calculation per input value, with the C-prefixed fields taken from that value.
        /// The D-prefixed fields come from the first calculation value with the same Step. If no
        /// calculation value has that step, the D fields are left unset.
        /// </summary>
        private static List<Calculation> GetCalcs(List<DensitySettingValue> densityValues, List<DensitySettingValue> calcValues, Guid resultsourceId)
        {
            var calculations = new List<Calculation>();

            foreach (var densityValue in densityValues)
            {
                var calc = calcValues.FirstOrDefault(p => p.Step == densityValue.Step);
                Calculation calculation = new() { Step = densityValue.Step };
                calculations.Add(calculation);
                calculation.ResultsSourceId = resultsourceId;
                calculation.Id = Guid.NewGuid();
                calculation.Step = densityValue.Step;
                calculation.CBlue = densityValue.BDensityValue;
                calculation.CGreen = densityValue.GDensityValue;
                calculation.CRed = densityValue.RDensityValue;
                calculation.CDensity = densityValue.DDensityValue;
                if (null != calc)
                {
                    calculation.DBlue = calc.BDensityValue;
                    calculation.DGreen = calc.GDensityValue;
                    calculation.DRed = calc.RDensityValue;
                    calculation.DDensity = calc.DDensityValue;
                }
            }
            return calculations;
        }

        /// <summary>
        /// Maps each adjustment source id of the control strip to its AdjustName.
        /// </summary>
        public async Task<Dictionary<Guid, string>> AdjustmentNamesAsync(Guid csId)
        {
            using var qcDataEntities = GetEntity();
            return await (from p in qcDataEntities.AdjustmentSources
                          where p.ControlStripId == csId
                          select p).ToDictionaryAsync(p => p.Id, p => p.AdjustName);
        }

        /// <summary>
        /// Same result as GetAdjustmentFactorsAsync, reached under a second name.
        /// </summary>
        public Task<IList<DensitySettingValue>> AdjustmentValues(Guid adjustId) => GetAdjustmentFactorsAsync(adjustId);

        /// <summary>
        /// Retrieves the density setting values of an adjustment source, ordered by step.
        /// </summary>
        /// <param name="adjustId">The unique identifier of the adjustment source.</param>
        /// <returns>The density setting values of the adjustment source.</returns>
        public async Task<IList<DensitySettingValue>> GetAdjustmentFactorsAsync(Guid adjustId)
        {
            using var context = GetEntity();

            // The filter goes through the AdjustmentSource navigation. Note that the constructor
            // takes red, green, blue, density in that order after Step. The array returned is
            // ordered by Step.
            return await context.AdjustmentFactors.Where(p => p.AdjustmentSource.Id == adjustId)
                .OrderBy(o => o.Step)
                .Select(g => new DensitySettingValue(g.Step, g.Red, g.Green, g.Blue, g.Density))
                .ToArrayAsync();
        }

        /// <summary>
        /// Maps each variant id of the control strip to its Name.
        /// </summary>
        public async Task<Dictionary<Guid, string>> VariantsAsync(Guid csId)
        {
            using var qcDataEntities = GetEntity();
            return await (from p in qcDataEntities.ControlStripVariants
                          where p.ControlStripId == csId
                          select p).ToDictionaryAsync(p => p.Id, p => p.Name);
        }

        /// <summary>
        /// Maps each reference offsets source id of the control strip to its Code.
        /// </summary>
        public async Task<Dictionary<Guid, string>> CorrectionFactorsNamesAsync(Guid csId)
        {
            using var qcDataEntities = GetEntity();
            return await (from p in qcDataEntities.RefOffsetsSources
                          where p.ControlStripId == csId
                          select p).ToDictionaryAsync(p => p.Id, p => p.Code);
        }

        public Task<IList<DensitySettingValue>> CorrectionFactorsValues(Guid factorId) => GetDensitySettingsForFactorIdAsync(factorId);

        /// <summary>
        /// A null from the variant lookup becomes an empty collection, so callers never get null
        /// from this method.
        /// </summary>
        public async Task<IList<DensitySettingValue>> CorrectionFactorsVariantValues(Guid variantId) => await GetDensitySettingsForVariantIdAsync(variantId) ?? [];

        /// <summary>
        /// ToList runs the query while the context is still open. A deferred query returned from
        /// here would run only after the using declaration had disposed the context.
        /// </summary>
        public IList<ControlStripItem> ControlStrips()
        {
            using var qcDataEntities = GetEntity();
            var controlStrips = from c in qcDataEntities.ControlStrips.AsNoTracking()
                                select new ControlStripItem
                                (
                                    id: c.Id,
                                    manufacturer: c.Manufacturer,
                                    name: c.Name,
                                    npr: c.NPR,
                                    description: c.Description,
                                    index: c.Index,
                                    aim: c.Aim,
                                    reference: c.Reference,
                                    instruction: c.Instructions
                                );
            return controlStrips.ToList();

        }

        /// <summary>
        /// Async form of ControlStrips, with the same projection.
        /// </summary>
        public async Task<IList<ControlStripItem>> ControlStripsAsync()
        {
            using var qcDataEntities = GetEntity();
            IQueryable<ControlStripItem> controlStrips = from c in qcDataEntities.ControlStrips.AsNoTracking()
                                                         select new ControlStripItem
                                                         (
                                                             id: c.Id,
                                                             manufacturer: c.Manufacturer,
                                                             name: c.Name,
                                                             npr: c.NPR,
                                                             description: c.Description,
                                                             index: c.Index,
                                                             aim: c.Aim,
                                                             reference: c.Reference,
                                                             instruction: c.Instructions
                                                         );
            return await controlStrips.ToListAsync();
        }

        /// <summary>
        /// Maps every control strip id to its Name, with no filter.
        /// </summary>
        public async Task<Dictionary<Guid, string>> ControlStripDict()
        {
            using var qcDataEntities = GetEntity();
            return await qcDataEntities.ControlStrips.ToDictionaryAsync(p => p.Id, p => p.Name);
        }

        /// <summary>
        /// Same pattern as UpdateDateSentResultsSource, but for an aims source: false when the id
        /// is not found, otherwise the outcome of the save.
        /// </summary>
        public bool UpdateDateSentAimsSource(Guid id, DateTime dateSent)
        {
            using var qcDataEntities = GetEntity();
            var aim = qcDataEntities.AimsSources.FirstOrDefault(p => p.Id == id);
            if (aim == null)
            {
                return false;
            }

            aim.DateSent = dateSent;
            return SaveEntity(qcDataEntities, nameof(UpdateDateSentAimsSource));
        }

        /// <summary>
        /// AddOrUpdateAdjusts returns the adjustment source id, and the method hands it back only
        /// if the save succeeds; otherwise it returns null. The single timestamp taken at the start
        /// is passed in for the adjustment.
        /// </summary>
        public async Task<Guid?> SaveAdjust(Guid controlStripId, Guid? adjustId, IList<DensityReading> referenceAdjustReading, string? name, string? description)
        {
            var dateTime = DateTime.Now;
            using var qcDataEntities = GetEntity();
            var adjustmentSourceId = await ReferenceAdjustments.AddOrUpdateAdjusts(qcDataEntities, adjustId, referenceAdjustReading, controlStripId, name, description, dateTime);
            if (!await SaveEntityAsync(qcDataEntities, nameof(SaveAdjust)))
            {
                return null;
            }
            return adjustmentSourceId;
        }

        /// <summary>
        /// Saves an aim in one database transaction, in this order: reference strip, an
        /// intermediate save, optional reference offsets, aim source, per-step aims, a final save,
        /// then commit. The one dateTime taken at the start is passed to each step that records a
        /// time.
        /// </summary>
        public async Task<bool> SaveAim(Guid siteId, string? aimName, string? code, string? comment, Guid controlStripId, Guid? refstripId, Guid? variantId, Guid? refOffsetId, Guid? adjustId, IList<DensityReading> aimDensityReading, IList<DensityReading> referenceStripReading, IList<DensityReading> referenceOffsetsReading)
        {
            DateTime dateTime = DateTime.Now;
            using var qcDataEntities = GetEntity();
            // Everything written through this context from here up to Commit is kept or dropped as
            // one unit.
            using var dbcxtransaction = await qcDataEntities.Database.BeginTransactionAsync();

            var referenceStripSourceId = await ReferenceStripUpdate.AddOrUpdateRefStrips(qcDataEntities, refstripId, referenceStripReading, controlStripId, code, dateTime);
            // An early return disposes the transaction without a commit, so the reference strip
            // changes saved above are not kept.
            if (null == referenceStripSourceId)
            {
                return false;
            }

            // Writes the reference strip changes inside the open transaction. They become
            // permanent only at the commit below.
            await qcDataEntities.SaveChangesAsync();

            Guid? referenceOffsetsSourceId = null;
            // When no offsets reading is given, no offsets are saved and a null offsets id is
            // passed on to the aim source.
            if (referenceOffsetsReading != null)
            {
                referenceOffsetsSourceId = await ReferenceOffsets.AddOrUpdateRefOffsets(qcDataEntities, refOffsetId, referenceOffsetsReading, controlStripId, variantId, code, dateTime);
                if (null == referenceOffsetsSourceId)
                {
                    // As with the strip step, returning here skips the commit.
                    return false;
                }
            }
            // Calling Value is safe here because a null reference strip id has already returned
            // above.
            var aimsSourceId = await AddUpdateAimSource(qcDataEntities, controlStripId, referenceStripSourceId.Value, adjustId, variantId, referenceOffsetsSourceId, dateTime, aimName, code, comment, siteId);
            await AddAims(qcDataEntities, aimDensityReading, aimsSourceId);

            // If the final save fails, the transaction is rolled back so the intermediate
            // reference strip save is undone as well.
            if (!await SaveEntityAsync(qcDataEntities, nameof(SaveAim)))
            {
                await dbcxtransaction.RollbackAsync();
                return false;
            }

            dbcxtransaction.Commit();
            return true;
        }

        /// <summary>
        /// Lists the ids of aims sources not yet marked with a DateSent. UpdateDateSentAimsSource
        /// is what sets that date.
        /// </summary>
        public IList<Guid> GetAimsSourceNoDateSent()
        {
            using var qcDataEntities = GetEntity();
            var ids = from p in qcDataEntities.AimsSources
                      where p.DateSent == null
                      select p.Id;

            return ids.ToList();
        }

        /// <summary>
        /// Updates or inserts one Aim per reading, matched on aims source and Step. Each lookup
        /// queries the database, and when no row is found a new Aim with a fresh id is added to the
        /// context. The blue, green, red and density values are overwritten either way. Nothing is
        /// saved here; SaveAim's later save writes these changes.
        /// </summary>
        private static async Task AddAims(QCDataEntities qcDataEntities, IList<DensityReading> aimDensityReading, Guid aimsSourceId)
        {
            foreach (var densityResult in aimDensityReading)
            {
                var aim = await qcDataEntities.Aims.FirstOrDefaultAsync(p => p.AimsSourceId == aimsSourceId && p.Step == densityResult.Step);
                if (null == aim)
                {
                    aim = new Aim
                    {
                        Id = Guid.NewGuid(),
                        AimsSourceId = aimsSourceId,
                        Step = densityResult.Step
                    };
                    qcDataEntities.Aims.Add(aim);
                }
                aim.Blue = densityResult.BDensityValue;
                aim.Green = densityResult.GDensityValue;
                aim.Red = densityResult.RDensityValue;
                aim.Density = densityResult.DDensityValue;
            }

        }

    }
}
