/*
 * Copies control strip definitions from an online source into the local QC database and reports
 * progress through the UpdateDb event. A caller first awaits GetDownloaded, which fills a
 * CsDownloaded with five lists, and then passes that object to UpdateCsData. UpdateCsData upserts
 * strips, removes local strips that are absent or hidden on the server, and then upserts variants,
 * inputs, results and limits, all inside one database transaction. DeleteCs instead wipes all five
 * control strip tables. Passing a db path to either method changes DataManager.DataFile before the
 * context is opened, and that assignment stays in place for later calls.
 */
using DataTransfer;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NET6Data;
using System.Runtime.CompilerServices;
using Transfer;

namespace Upgrade
{
    /// <summary>
    /// Carries one progress report; in the calls shown, Percent runs from 1 to 100 and Message is a
    /// short status line.
    /// </summary>
    public class UpdateEventArgs : EventArgs
    {
        public int Percent;
        public string Message = string.Empty;
    }

    /// <summary>
    /// Holds the five downloaded lists; a null list means that set was not fetched, and
    /// UpdateCsData aborts only when controlStrips is null.
    /// </summary>
    public class CsDownloaded
    {
        public List<ControlStripTransfer>? controlStrips;
        public List<ControlStripVariantTransfer>? variants;
        public List<ControlStripInputTransfer>? inputs;
        public List<ControlStripResultTransfer>? results;
        public List <ControlStripLimitTransfer>? limits;
    }

    public class LoadCsData
    {
        private ILogger<LoadCsData> _logger;
        /// <summary>
        /// Resolves the logger from the shared service provider, so the provider must be built
        /// before this class is constructed; GetRequiredService throws if no logger is registered.
        /// </summary>
        public LoadCsData()
        {
            _logger = CommonValues.ServiceHelper.Services!.GetRequiredService<ILogger<LoadCsData>>();
        }

        public event UpdateDbDel? UpdateDb;

        /// <summary>
        /// Fetches the five sets one after another, raising progress from 1 to 50 before each
        /// fetch; an exception from any fetch propagates, so no partial result is returned, and the
        /// using statement disposes the source afterwards.
        /// </summary>
        public async Task<CsDownloaded> GetDownloaded()
        {
            using ControlStripsData controlStripsData = new();
            CsDownloaded csDownloaded = new();
            OnUpdateDb(1, "Getting online data 1/5");
            csDownloaded.controlStrips = await controlStripsData.GetControlStripsData();
            OnUpdateDb(20, "Getting online data 2/5");
            csDownloaded.variants = await controlStripsData.GetControlStripsVariantsData();
            OnUpdateDb(30, "Getting online data 3/5");
            csDownloaded.inputs = await controlStripsData.GetControlStripsInputData();
            OnUpdateDb(40, "Getting online data 4/5");
            csDownloaded.results = await controlStripsData.GetControlStripsResultData();
            OnUpdateDb(50, "Getting online data 5/5");
            csDownloaded.limits = await controlStripsData.GetControlStripsLimitData();

            return csDownloaded;
        }

        /// <summary>
        /// Children are queued for removal before their strips, and one SaveChanges applies every
        /// delete together, so a failure leaves all five tables as they were.
        /// </summary>
        public void DeleteCs(string? db = null)
        {
            if (db != null)
                DataManager.DataFile = db;
            using QCDataEntities qcDb = Data.GetEntity()!;
            List<ControlStripVariant> variants = [.. qcDb.ControlStripVariants];
            qcDb.ControlStripVariants.RemoveRange(variants);
            List<ControlStripLimit> limits = [.. qcDb.ControlStripLimits];
            qcDb.ControlStripLimits.RemoveRange(limits);
            List<ControlStripInput> inputs = [.. qcDb.ControlStripInputs];
            qcDb.ControlStripInputs.RemoveRange(inputs);
            List<ControlStripResult> results = [.. qcDb.ControlStripResults];
            qcDb.ControlStripResults.RemoveRange(results);
            List<ControlStrip> controlStrips = [.. qcDb.ControlStrips];
            qcDb.ControlStrips.RemoveRange(controlStrips);
            qcDb.SaveChanges();
        }

        /// <summary>
        /// Returns (success, message); the message lists the added counts and the removed count, or
        /// a short error text.
        /// </summary>
        public async Task<(bool, string)> UpdateCsData(CsDownloaded csDownloaded, string? db = null)
        {
            string message = string.Empty;
            if (db != null)
                DataManager.DataFile = db;
            using QCDataEntities qcDataEntities = Data.GetEntity()!;
            // Every change below is saved by one SaveEntityAsync call and committed here; the
            // early return on null strips disposes the transaction uncommitted, which rolls it
            // back.
            using var dbcxtransaction = qcDataEntities.Database.BeginTransaction();
            var controlStrips = csDownloaded.controlStrips;
            var variants = csDownloaded.variants;
            var inputs = csDownloaded.inputs;
            var results = csDownloaded.results;
            var limits = csDownloaded.limits;

            if (controlStrips == null)
                return (false, "Control strip error");

            OnUpdateDb(60, "Updating Control strips ");
            // Adding runs before removing, and the removal query reads the database, so strips
            // added here, still unsaved, are never removal candidates.
            var addControlStrips = await AddControlStripsAsync(controlStrips, qcDataEntities);

            // Local strips are matched to the download by Name, not Id, so a renamed strip is
            // removed even though the add step also updated it by Id.
            int removed = await RemoveControlstripsAsync(controlStrips, qcDataEntities);

            // csIds holds the downloaded strips that are not hidden, the ones kept above. Child
            // rows whose ControlStripId is not in this list are skipped.
            var csIds = controlStrips.Where(p => p.Hidden != 1).Select(p => p.Id).ToList();
            var localCsIds = qcDataEntities.ControlStrips.Select(p => p.Id).ToList();

            int varCount = 0;
            if (variants != null)
            {
                OnUpdateDb(65, $"Control strips {variants.Count} {addControlStrips}");
                varCount = await AddControlStripVariantsAsync(variants, csIds, qcDataEntities);
                OnUpdateDb(70, $"Variants {variants.Count} {varCount}");
            }

            int inputCount = 0;
            if (inputs != null)
            {
                inputCount = await AddProcessInputsAsync(inputs, csIds, qcDataEntities);
                OnUpdateDb(75, $"Inputs {inputs.Count} {inputCount}");
            }

            int resultCount = 0;
            if (results != null)
            {
                resultCount = await AddProcessResultsAsync(results, csIds, qcDataEntities);
                OnUpdateDb(90, $"Results {results.Count} {resultCount}");
            }

            int limitCount = 0;
            if (limits != null)
            {
                limitCount = await AddProcessLimitsAsync(limits, csIds, qcDataEntities, 1);
                OnUpdateDb(100, $"Limits {limits.Count} {limitCount}");
            }

            // A failed save is already logged by SaveEntityAsync, so only the rollback and a
            // generic message remain here.
            if (await SaveEntityAsync(qcDataEntities))
            {
                await dbcxtransaction.CommitAsync();
                message = $"added:{Environment.NewLine}{addControlStrips} control strips {Environment.NewLine}{varCount} variants {Environment.NewLine}{inputCount} inputs {Environment.NewLine}{resultCount} results {Environment.NewLine}{limitCount} limits {Environment.NewLine}removed: {removed}";
                OnUpdateDb(100, "Finished");
                return (true, message);
            }

            else
            {
                await dbcxtransaction.RollbackAsync();
                return (false, "Update failed");
            }
        }
        /// <summary>
        /// The CallerMemberName attribute fills caller with the calling method's name, for example
        /// "UpdateCsData", so the log shows which step failed; any exception becomes false instead
        /// of propagating.
        /// </summary>
        private async Task<bool> SaveEntityAsync(QCDataEntities qcDataEntities, [CallerMemberName] string caller = "")
        {
            try
            {
                await qcDataEntities.SaveChangesAsync();
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while saving control strip data to the database by " + caller);
                return false;
            }
        }
        /// <summary>
        /// Counts local strips queued for deletion without saving them; the caller's single save
        /// applies the deletes.
        /// </summary>
        private static async Task<int> RemoveControlstripsAsync(List<ControlStripTransfer> controlstrips, QCDataEntities qcDataEntities)
        {
            int count = 0;
            var localControlstrips = await qcDataEntities.ControlStrips.ToListAsync();
            foreach (var localControlstrip in localControlstrips)
            {
                // A strip referenced by any AimsSources row is never removed, even when the server
                // hides it or no longer lists it.
                if (!qcDataEntities.AimsSources.Any(p => p.ControlStripId == localControlstrip.Id))
                {
                    var controlstrip = controlstrips.FirstOrDefault(p => p.Name == localControlstrip.Name);
                    // No server strip with this Name means the strip was dropped online, so it is
                    // deleted.
                    if (controlstrip == null)
                    {
                        qcDataEntities.ControlStrips.Remove(localControlstrip);
                        count++;
                    }
                    else
                        if (controlstrip.Hidden != null && controlstrip.Hidden == 1)
                    {
                        qcDataEntities.ControlStrips.Remove(localControlstrip);
                        count++;
                    }
                }
            }
            if(qcDataEntities.ChangeTracker.HasChanges())
            {
                var changes = qcDataEntities.ChangeTracker.Entries().Where(p=>p.State != EntityState.Unchanged).ToList();
            }
            return count;
        }
        /// <summary>
        /// Removes every strip and saves at once, unlike the upsert helpers, which leave saving to
        /// their caller.
        /// </summary>
        private static async Task RemoveControlStrips(QCDataEntities qcDataEntities)
        {
            var existingProcessControlstrips = qcDataEntities.ControlStrips;
            qcDataEntities.ControlStrips.RemoveRange(existingProcessControlstrips);
            await qcDataEntities.SaveChangesAsync();
        }
        /// <summary>
        /// Upserts strips by Id, so a new row takes the server's Id; only inserts are counted,
        /// while existing rows are overwritten field by field.
        /// </summary>
        private static async Task<int> AddControlStripsAsync(List<ControlStripTransfer> controlstrips, QCDataEntities qcDataEntities)
        {
            int count = 0;
            Dictionary<int, Guid> controlStripDictionary = [];
            foreach (ControlStripTransfer serverControlstrip in controlstrips)
            {
                // Hidden strips are neither added nor updated; a local copy of one is left to
                // RemoveControlstripsAsync.
                if (serverControlstrip.Hidden != null)
                    if (serverControlstrip.Hidden.Value == 1)
                        continue;
                var localControlstrip = await qcDataEntities.ControlStrips.Where(p => p.Id == serverControlstrip.Id).FirstOrDefaultAsync();
                if (localControlstrip == null)
                {
                    localControlstrip = new ControlStrip
                    {
                        Id = serverControlstrip.Id
                    };
                    qcDataEntities.ControlStrips.Add(localControlstrip);
                    count++;
                }
                localControlstrip.Name = serverControlstrip.Name;
                localControlstrip.Index = serverControlstrip.Index;
                localControlstrip.Aim = serverControlstrip.Aim;
                localControlstrip.Category = serverControlstrip.Category;
                localControlstrip.Manufacturer = serverControlstrip.Manufacturer;
                localControlstrip.NPR = serverControlstrip.NPR;
                // A null Description is stored as an empty string, while the other text fields are
                // copied as they are.
                localControlstrip.Description = serverControlstrip.Description ?? string.Empty;
                localControlstrip.Instructions = serverControlstrip.Instructions;
                localControlstrip.Reference = serverControlstrip.Reference;

                // ReversOffsets is normalized to 0 or 1: null, 0 or any value other than 1 all
                // become 0.
                if (serverControlstrip.ReversOffsets != null && serverControlstrip.ReversOffsets.Value == 1)
                    localControlstrip.ReversOffsets = 1;
                else
                    localControlstrip.ReversOffsets = 0;

                // Because hidden strips were skipped above, every strip that reaches this point is
                // stored with Hidden 0.
                if (serverControlstrip.Hidden != null && serverControlstrip.Hidden.Value == 1)
                    localControlstrip.Hidden = 1;
                else
                    localControlstrip.Hidden = 0;
                // Add throws ArgumentException if two kept strips share an Index, which aborts the
                // whole update before anything is saved.
                controlStripDictionary.Add(localControlstrip.Index, localControlstrip.Id);
            }

                return count;
        }

        /// <summary>
        /// Returns the number of tracked entries that are Added, Modified or Deleted, or 0 when the
        /// tracker reports no changes.
        /// </summary>
        private static int DetectChanges(QCDataEntities qcDataEntities)
        {
            if (qcDataEntities.ChangeTracker.HasChanges())
            {
                return qcDataEntities.ChangeTracker.Entries().Where(p => p.State != EntityState.Unchanged).Count();
            }
            return 0;
        }

        private static async Task<int> AddControlStripVariantsAsync(IList<ControlStripVariantTransfer> controlstripVariants, List<Guid> csIds, QCDataEntities qcDataEntities)
        {
            int count = 0;
            foreach (ControlStripVariantTransfer serverVariant in controlstripVariants)
            {
                // Rows for a strip that is hidden, or missing from the download, are skipped, so
                // they cannot reference a strip that was not kept.
                if (!csIds.Contains(serverVariant.ControlStripId))
                    continue;
                // Variants are keyed by ControlStripId plus Index. The server Id is taken only by a
                // new row, since an existing row's key cannot change.
                var localVariant = await qcDataEntities.ControlStripVariants.Where(p => p.ControlStripId == serverVariant.ControlStripId && p.Index == serverVariant.Index).FirstOrDefaultAsync();
                if (localVariant == null)
                {
                    localVariant = new ControlStripVariant
                    {
                        Id = serverVariant.Id,
                        ControlStripId = serverVariant.ControlStripId,
                        Index = serverVariant.Index,
                    };
                    qcDataEntities.ControlStripVariants.Add(localVariant);
                    count++;
                }
                // Name and Sort are refreshed on both new and existing rows.
                localVariant.Name = serverVariant.Name;
                localVariant.Sort = serverVariant.Sort;
            }
                return count;
        }

        /// <summary>
        /// Upserts inputs in the same way as variants and returns how many new rows were queued;
        /// updates are not counted.
        /// </summary>
        private static async Task<int> AddProcessInputsAsync(IList<ControlStripInputTransfer> serverProcessInputs, List<Guid> csIds, QCDataEntities qcDataEntities)
        {
            int count = 0;
            foreach (ControlStripInputTransfer input in serverProcessInputs)
            {
                if (!csIds.Contains(input.ControlStripId))
                    continue;
                // Inputs are keyed by ControlStripId plus Step. Step is widened to short when a
                // new row is created.
                var localProcessInput = await qcDataEntities.ControlStripInputs.FirstOrDefaultAsync(p => p.ControlStripId == input.ControlStripId && p.Step == input.Step);
                if (localProcessInput == null)
                {
                    localProcessInput = new ControlStripInput
                    {
                        ControlStripId = input.ControlStripId,
                        Step = input.Step,
                        Id = input.Id
                    };
                    qcDataEntities.ControlStripInputs.Add(localProcessInput);
                    count++;
                }
                localProcessInput.Value = input.Value;
                localProcessInput.Blue = input.Blue;
                localProcessInput.Green = input.Green;
                localProcessInput.Red = input.Red;
                localProcessInput.Density = input.Density;
                localProcessInput.StepName = input.StepName;
                localProcessInput.DisplayOrder = input.DisplayOrder;
            }
                return count;
        }

        /// <summary>
        /// Results are upserted by ControlStripId plus Step, like inputs, and take the server Id
        /// only when created; the return value counts inserts only.
        /// </summary>
        private static async Task<int> AddProcessResultsAsync(IList<ControlStripResultTransfer> serverProcessOutputs, List<Guid> csIds, QCDataEntities qcDataEntities)
        {
            int count = 0;
            foreach (ControlStripResultTransfer output in serverProcessOutputs)
            {
                if (!csIds.Contains(output.ControlStripId))
                    continue;
                var localProcessOutput = await qcDataEntities.ControlStripResults.FirstOrDefaultAsync(p => p.ControlStripId == output.ControlStripId && p.Step == output.Step);
                if (localProcessOutput == null)
                {
                    localProcessOutput = new ControlStripResult
                    {
                        Id = output.Id,
                        ControlStripId = output.ControlStripId,
                        Step = output.Step
                    };
                    qcDataEntities.ControlStripResults.Add(localProcessOutput);
                    count++;
                }
                // Values, colour channels, density, parameter and display order are overwritten on
                // every pass, so the local row mirrors the server after the save.
                localProcessOutput.Value = output.Value;
                localProcessOutput.Blue = output.Blue;
                localProcessOutput.Green = output.Green;
                localProcessOutput.Red = output.Red;
                localProcessOutput.Density = output.Density;
                localProcessOutput.Step = output.Step;

                localProcessOutput.Parameter = output.Parameter;
                localProcessOutput.DisplayOrder = output.DisplayOrder;
            }
                return count;
        }

        /// <summary>
        /// Limits are upserted by ControlStripId plus Step; each limit value is divided by divider
        /// before it is stored.
        /// </summary>
        private static async Task<int> AddProcessLimitsAsync(IList<ControlStripLimitTransfer> serverProcessLimits, List<Guid> csIds, QCDataEntities qcDataEntities, int divider = 1)
        {
            int count = 0;
            foreach (ControlStripLimitTransfer processLimit in serverProcessLimits)
            {
                if (!csIds.Contains(processLimit.ControlStripId))
                    continue;

                var localProcessLimit = await qcDataEntities.ControlStripLimits.Where(p => p.ControlStripId == processLimit.ControlStripId && p.Step == processLimit.Step).FirstOrDefaultAsync();
                if (localProcessLimit == null)
                {
                    localProcessLimit = new ControlStripLimit();
                    localProcessLimit.Id = processLimit.Id;
                    localProcessLimit.ControlStripId = processLimit.ControlStripId;
                    localProcessLimit.Step = processLimit.Step;
                    qcDataEntities.ControlStripLimits.Add(localProcessLimit);
                    count++;
                }
                // A zero limit is stored as null, so zero cannot be kept as a real limit; with
                // divider 1, as UpdateCsData passes, a server value of 12 is stored as 12 and a
                // value of 0 becomes null.
                localProcessLimit.LAction = processLimit.LAction == 0 ? null : (decimal?)(processLimit.LAction / divider);
                localProcessLimit.LControl = processLimit.LControl == 0 ? null : (decimal?)(processLimit.LControl / divider);
                localProcessLimit.UAction = processLimit.UAction == 0 ? null : (decimal?)(processLimit.UAction / divider);
                localProcessLimit.UControl = processLimit.UControl == 0 ? null : (decimal?)(processLimit.UControl / divider);
                localProcessLimit.SpreadLimit = processLimit.SpreadLimit == 0 ? null : (decimal?)(processLimit.SpreadLimit / divider);
                localProcessLimit.Step = processLimit.Step;
            }
                return count;
        }
        /// <summary>
        /// Raises UpdateDb synchronously on the calling thread; with no subscribers, the
        /// null-conditional call does nothing.
        /// </summary>
        protected virtual void OnUpdateDb(int percent, string message)
        {
            UpdateDb?.Invoke(this, new UpdateEventArgs() { Message = message, Percent = percent });
        }
    }
    /// <summary>
    /// Signature for UpdateDb handlers; the sender is the LoadCsData instance raising the event.
    /// </summary>
    public delegate void UpdateDbDel(object sender, UpdateEventArgs updateEventArgs);
}
