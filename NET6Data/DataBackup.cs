/*
 * Copies data from a source database file into a destination file through two Entity Framework
 * Core contexts of the same type, `QCDataEntities`. Rows are matched by Id, so existing
 * destination rows are overwritten and missing ones are inserted. BackUp runs fixed stages in
 * order: control strips, site, aims, equipment, results and then settings. Each stage calls
 * several per-table copy methods, then saves and commits in its own transaction on the
 * destination. Progress goes out through the progress event as a percentage with a label, and a
 * cancellation token is polled between stages. NewFile instead prepares a destination by running a
 * SQL script found beside the application.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NET6Data
{
    /// <summary>
    /// Holds the two file paths and the two open contexts. A context is created only by NewFile or
    /// BackUp, and each call disposes the context it replaces before opening a new one. Dispose the
    /// instance to close whichever contexts are still open.
    /// </summary>
    public class DataBackup : IDisposable
    {
        /// <summary>
        /// Signature of the progress event. The sender is this DataBackup instance, and the
        /// BackupProgress carries the percentage and label that OnProgress fills in.
        /// </summary>
        public delegate void Progress(object sender, BackupProgress progress);
        public event Progress progress;
        /// <summary>
        /// Path handed to the source context. It is null when the single-argument constructor is
        /// used, and in that case BackUp does not reopen a source context.
        /// </summary>
        private readonly string _source;
        private readonly string _dest;
        /// <summary>
        /// Both contexts stay null until first opened, so Dispose and the reopen steps use
        /// null-conditional calls on them.
        /// </summary>
        private QCDataEntities qcDataEntitiesSource;
        private QCDataEntities qcDataEntitiesDest;
        /// <summary>
        /// Only stores the paths; no file or connection is opened until NewFile or BackUp runs.
        /// </summary>
        public DataBackup(string source, string dest)
        {
            _source = source;
            _dest = dest;
        }
        /// <summary>
        /// Sets only the destination path. NewFile reads nothing but the destination, so it works
        /// with an instance built this way.
        /// </summary>
        public DataBackup(string dest)
        {
            _source = null;
            _dest = dest;
        }
        /// <summary>
        /// Each call builds a new context over the given file, and the caller owns it. This class
        /// disposes it when the field holding it is replaced and in Dispose.
        /// </summary>
        private QCDataEntities GetSourceEntities(string file)
        {
            return new QCDataEntities(file);
        }
        /// <summary>
        /// Builds the destination context the same way; NewFile and BackUp store the result in
        /// qcDataEntitiesDest.
        /// </summary>
        private QCDataEntities GetDestEntities(string file)
        {
            return new QCDataEntities(file);
        }
        /// <summary>
        /// Opens a fresh destination context and runs the whole text of UpdateCs.sql against it as
        /// one raw SQL command. It returns false when the context cannot be created or the script
        /// file is absent. Errors while reading or executing the script are not caught here and
        /// reach the caller.
        /// </summary>
        public async Task<bool> NewFile()
        {
            try
            {
                // The previous destination context is disposed first, so calling NewFile twice, or
                // after BackUp, does not leave the earlier context open.
                qcDataEntitiesDest?.Dispose();
                qcDataEntitiesDest = GetDestEntities(_dest);
            }
            catch (System.Exception)
            {
                return false;
            }
            // The script path is built from the application base directory, not the current
            // working directory. It is found the same way wherever the process was started from.
            var create = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateCs.sql");
            if (File.Exists(create) == false)
            {
                return false;
            }
            if (qcDataEntitiesDest != null)
            {
                // The file contents are passed as they are, with no parameters, so the script must
                // be something the destination database accepts in a single ExecuteSqlRawAsync
                // call.
                var sql = await File.ReadAllTextAsync(create);
                await qcDataEntitiesDest.Database.ExecuteSqlRawAsync(sql);
                return true;
            }
            return false;
        }
        private void AddControlStrip(Guid id, string npr, string name, string manufacturer, byte aim, string category, short index, byte reference, string description, string instructions)
        {
            var val = new ControlStrip();
            val.Id = id;
            val.Aim = aim;
            val.Category = category;
            val.Hidden = null;
            val.Index = index;
            val.Description = description;
            val.NPR = npr;
            val.Name = name;
            val.Manufacturer = manufacturer;
            val.ReversOffsets = null;
            val.Reference = reference;
            val.Instructions = instructions;
        }
        /// <summary>
        /// Runs the stages in order and returns true only when every stage up to the results
        /// succeeds. A stage that returns false or throws ends the run with false, and stages
        /// already committed stay in the destination. The token is polled only between stages and
        /// inside the results steps, so a cancellation takes effect at the next check, not in the
        /// middle of a table. For example, cancelling during the aims stage lets that stage finish
        /// and commit; the run then returns false before equipment starts.
        /// </summary>
        public async Task<bool> BackUp(Dictionary<string, string> settings, CancellationToken token)
        {
            OnProgress(0, "Backing up");
            try
            {
                // Without a source path the source context is not reopened here, yet every copy
                // stage below reads from qcDataEntitiesSource.
                if (_source != null)
                {
                    qcDataEntitiesSource?.Dispose();
                    qcDataEntitiesSource = GetSourceEntities(_source);
                }
                qcDataEntitiesDest?.Dispose();
                qcDataEntitiesDest = GetDestEntities(_dest);
            }
            catch (System.Exception)
            {
                return false;
            }
            if (token.IsCancellationRequested)
            {
                return false;
            }
            // Each stage has its own try block, so an exception, including one thrown while
            // opening that stage's transaction, becomes a false result instead of escaping BackUp.
            try
            {
                if (!await BackupControlStripsAsync())
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            if (token.IsCancellationRequested)
            {
                return false;
            }
            // The percentages are fixed milestones, not row counts: 0 at start, 10 for site, 15
            // for aims with 20 to 50 reported inside it, and 60 for equipment. The later stages
            // report 70, 75 and 80 from inside themselves, 90 appears only when settings fail, and
            // 100 marks the end.
            OnProgress(10, "Site");
            try
            {
                if (!await BackupSiteAsync())
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            if (token.IsCancellationRequested)
            {
                return false;
            }
            OnProgress(15, "Aims");
            try
            {
                if (!await BackupAllAimsAsync())
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            if (token.IsCancellationRequested)
            {
                return false;
            }
            OnProgress(60, "Equipment");
            try
            {
                if (!await BackupAllEquipmentsAsync())
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            if (token.IsCancellationRequested)
            {
                return false;
            }
            // Results are written in two separate transactions inside BackupAllResultsAsync. The
            // token is passed down because those steps also check it partway through.
            try
            {
                if (!await BackupAllResultsAsync(token))
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            // Settings run outside any try block. A false result only reports a 90% message, and
            // the backup still returns true. An exception thrown by this step is not caught in
            // BackUp and propagates to its caller.
            if (!await BackupSettings(settings))
            {
                OnProgress(90, "Settings not backed up");
            }

            OnProgress(100, "Finished");
            return true;
        }
        /// <summary>
        /// Writes each dictionary pair into the destination Settings table, using Setting1 as the
        /// key column. A key not yet present gets a new row with a fresh Guid Id, and a null value
        /// is stored as an empty string. Settings already in the destination but absent from the
        /// dictionary are left untouched, and an empty dictionary just saves with no changes.
        /// </summary>
        private async Task<bool> BackupSettings(Dictionary<string, string> settings)
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();
            foreach (var setting in settings)
            {
                var settingEntity = await qcDataEntitiesDest.Settings.FirstOrDefaultAsync(p => p.Setting1 == setting.Key);
                if (settingEntity == null)
                {
                    settingEntity = new Setting();
                    settingEntity.Setting1 = setting.Key;
                    settingEntity.Id = Guid.NewGuid();
                    qcDataEntitiesDest.Settings.Add(settingEntity);
                }
                settingEntity.Value = setting.Value ?? "";
            }
            // If SaveAsync fails, the method returns without committing. Disposing the uncommitted
            // transaction at the end of the using scope rolls it back.
            if (await SaveAsync())
            {
                await transaction.CommitAsync();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copies the process and control-strip tables in a fixed order. Processes come after
        /// process names, whose ids they carry, and the variants, inputs, results, steps and limits
        /// come after the strips named by their ControlStripId. All eight tables are written by one
        /// SaveAsync, so they commit together. An exception from any copy method leaves before the
        /// save, and the using scope disposes the transaction without committing it.
        /// </summary>
        private async Task<bool> BackupControlStripsAsync()
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();

            await BackupProcessNamesAsync();
            await BackupProcessesAsync();
            await BackupCsAsync();
            await BackupCsVariantsAsync();
            await BackupCsInputsAsync();
            await BackupCsResultsAsync();
            await BackupCsStepsAsync();
            await BackupCsLimitsAsync();

            if (await SaveAsync())
            {
                await transaction.CommitAsync();
                return true;
            }

            // Explicit rollback after a failed save; the pending changes remain tracked in the
            // destination context even though nothing from this stage is committed.
            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Copies site details before lab details, whose rows carry a SiteDetailId, and commits
        /// both tables in one transaction.
        /// </summary>
        private async Task<bool> BackupSiteAsync()
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();

            await BackupSiteDetailsAsync();
            await BackupLabDetailsAsync();

            if (await SaveAsync())
            {
                transaction.Commit();
                return true;
            }

            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Copies the reference strip, reference offset, adjustment and aims tables, with each
        /// source table ahead of the table whose rows carry its id. It reports progress from 20 to
        /// 50 between steps. AimsSources is copied after the RefStrips, RefOffsets and Adjustment
        /// source tables, whose ids its rows hold, and Aims comes last because its rows carry
        /// AimsSourceId.
        /// </summary>
        private async Task<bool> BackupAllAimsAsync()
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();

            await BackupRefStripsSourcesAsync();
            OnProgress(20, "Ref strips");
            await BackupReferenceStripsAsync();
            OnProgress(25, "Ref strips");
            await BackupRefOffsetsSourcesAsync();
            OnProgress(30, "Corr factors");
            await BackupReferenceOffsetsAsync();
            OnProgress(35, "Corr factors");
            await BackupAdjustmentSourcesAsync();
            OnProgress(40, "Adjustments");
            await BackupAdjustmentFactorsAsync();
            OnProgress(45, "Adjustments");
            await BackupAimsSourcesAsync();
            OnProgress(50, "Aims");
            await BackupAimsAsync();

            if (await SaveAsync())
            {
                transaction.Commit();
                return true;
            }

            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Runs the two result transactions in sequence, and the second is skipped when the first
        /// fails or is cancelled. They commit separately, so a failure in the second leaves the
        /// results sources already committed in the destination.
        /// </summary>
        private async Task<bool> BackupAllResultsAsync(CancellationToken token)
        {
            if (!await BackupResultsSourceAsync(token))
            {
                return false;
            }
            return await BackupResultsCalcsAsync(token);
        }
        /// <summary>
        /// On cancellation this returns before saving, and disposing the uncommitted transaction
        /// rolls it back. The rows copied in this step are then not written to the destination.
        /// </summary>
        private async Task<bool> BackupResultsSourceAsync(CancellationToken token)
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();
            await BackupResultsSourcesAsync();
            if (token.IsCancellationRequested)
            {
                return false;
            }
            OnProgress(75, "Results");
            if (await SaveAsync())
            {
                transaction.Commit();
                return true;
            }

            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Copies calculations, checks the token, and then copies results. Both tables carry
        /// ResultsSourceId, so they run after the previous transaction has committed
        /// ResultsSources.
        /// </summary>
        private async Task<bool> BackupResultsCalcsAsync(CancellationToken token)
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();

            await BackupCalculationsAsync();
            if (token.IsCancellationRequested)
            {
                return false;
            }
            OnProgress(80, "Results");
            await BackupResultsAsync();

            if (await SaveAsync())
            {
                transaction.Commit();
                return true;
            }

            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Equipment rows carry AimsSourceId, ControlStripId and LabDetailId. This stage therefore
        /// runs after the control-strip, site and aims stages have committed those tables.
        /// </summary>
        private async Task<bool> BackupAllEquipmentsAsync()
        {
            using var transaction = qcDataEntitiesDest.Database.BeginTransaction();
            await BackupEquipmentsAsync();
            OnProgress(70, "Equipment");
            if (await SaveAsync())
            {
                transaction.Commit();
                return true;
            }

            transaction.Rollback();
            return false;
        }
        /// <summary>
        /// Upserts every control strip by Id, with one destination query per source row. A missing
        /// row is created with the source's Id, then every listed column is overwritten from the
        /// source, so a rerun refreshes rather than duplicates. Destination rows whose Id is not in
        /// the source are never removed. Each Backup…Async copy method below follows this same
        /// pattern on its own table.
        /// </summary>
        private async Task BackupCsAsync()
        {
            var controlStrips = qcDataEntitiesSource.ControlStrips;
            foreach (var controlStrip in controlStrips)
            {
                // The lookup queries the destination database, not the context's local cache. Rows
                // added but not yet saved in this stage are not seen by it.
                var destStrip = await qcDataEntitiesDest.ControlStrips.FirstOrDefaultAsync(p => p.Id == controlStrip.Id);
                if (destStrip == null)
                {
                    destStrip = new ControlStrip();
                    destStrip.Id = controlStrip.Id;
                    qcDataEntitiesDest.ControlStrips.Add(destStrip);
                }
                destStrip.Name = controlStrip.Name;
                destStrip.Description = controlStrip.Description;
                destStrip.Aim = controlStrip.Aim;
                destStrip.Category = controlStrip.Category;
                destStrip.Reference = controlStrip.Reference;
                destStrip.Index = controlStrip.Index;
                destStrip.Hidden = controlStrip.Hidden;
                destStrip.Manufacturer = controlStrip.Manufacturer;
                destStrip.NPR = controlStrip.NPR;
                destStrip.Instructions = controlStrip.Instructions;
                destStrip.ReversOffsets = controlStrip.ReversOffsets;
            }
        }

        /// <summary>
        /// Same Id-based upsert for control strip inputs, copying the parent strip id, the colour
        /// channels, density, value, step, step name and display order.
        /// </summary>
        private async Task BackupCsInputsAsync()
        {
            var controlStripInputs = qcDataEntitiesSource.ControlStripInputs;
            foreach (var controlStripInput in controlStripInputs)
            {
                var csi = await qcDataEntitiesDest.ControlStripInputs.FirstOrDefaultAsync(p => p.Id == controlStripInput.Id);
                if (csi == null)
                {
                    csi = new ControlStripInput();
                    csi.Id = controlStripInput.Id;
                    qcDataEntitiesDest.ControlStripInputs.Add(csi);
                }
                csi.Value = controlStripInput.Value;
                csi.ControlStripId = controlStripInput.ControlStripId;
                csi.Blue = controlStripInput.Blue;
                csi.Green = controlStripInput.Green;
                csi.Red = controlStripInput.Red;
                csi.Density = controlStripInput.Density;
                csi.DisplayOrder = controlStripInput.DisplayOrder;
                csi.Step = controlStripInput.Step;
                csi.StepName = controlStripInput.StepName;
            }
        }
        /// <summary>
        /// Same upsert for control strip results, copying Parameter where inputs copy StepName.
        /// </summary>
        private async Task BackupCsResultsAsync()
        {
            var controlStripResults = qcDataEntitiesSource.ControlStripResults;
            foreach (var controlStripResult in controlStripResults)
            {
                var csr = await qcDataEntitiesDest.ControlStripResults.FirstOrDefaultAsync(p => p.Id == controlStripResult.Id);
                if (csr == null)
                {
                    csr = new ControlStripResult();
                    csr.Id = controlStripResult.Id;
                    qcDataEntitiesDest.ControlStripResults.Add(csr);
                }
                csr.Value = controlStripResult.Value;
                csr.ControlStripId = controlStripResult.ControlStripId;
                csr.Blue = controlStripResult.Blue;
                csr.Green = controlStripResult.Green;
                csr.Red = controlStripResult.Red;
                csr.Density = controlStripResult.Density;
                csr.DisplayOrder = controlStripResult.DisplayOrder;
                csr.Step = controlStripResult.Step;
                csr.Parameter = controlStripResult.Parameter;
            }
        }
        /// <summary>
        /// Same upsert for strip variants, copying the parent strip id, name, index and sort value.
        /// </summary>
        private async Task BackupCsVariantsAsync()
        {
            var controlStripVariants = qcDataEntitiesSource.ControlStripVariants;
            foreach (var controlStripVariant in controlStripVariants)
            {
                var csv = await qcDataEntitiesDest.ControlStripVariants.FirstOrDefaultAsync(p => p.Id == controlStripVariant.Id);
                if (csv == null)
                {
                    csv = new ControlStripVariant();
                    csv.Id = controlStripVariant.Id;
                    qcDataEntitiesDest.ControlStripVariants.Add(csv);
                }
                csv.ControlStripId = controlStripVariant.ControlStripId;
                csv.Name = controlStripVariant.Name;
                csv.Index = controlStripVariant.Index;
                csv.Sort = controlStripVariant.Sort;
            }
        }
        /// <summary>
        /// Same upsert for process names. It runs first in its stage, ahead of the processes that
        /// refer to it through ProcessNameId.
        /// </summary>
        private async Task BackupProcessNamesAsync()
        {
            var processNames = qcDataEntitiesSource.ProcessNames;
            foreach (var process in processNames)
            {
                var processName = await qcDataEntitiesDest.ProcessNames.FirstOrDefaultAsync(p => p.Id == process.Id);
                if (processName == null)
                {
                    processName = new ProcessName();
                    processName.Id = process.Id;
                    qcDataEntitiesDest.ProcessNames.Add(processName);
                }
                processName.NPR = process.NPR;
                processName.Name = process.Name;
            }
        }
        /// <summary>
        /// Same upsert for processes, copying the timestamp, description and the ProcessNameId
        /// link.
        /// </summary>
        private async Task BackupProcessesAsync()
        {
            var processes = qcDataEntitiesSource.Processes;
            foreach (var process in processes)
            {
                var destProcess = await qcDataEntitiesDest.Processes.FirstOrDefaultAsync(p => p.Id == process.Id);
                if (destProcess == null)
                {
                    destProcess = new Process();
                    destProcess.Id = process.Id;
                    qcDataEntitiesDest.Processes.Add(destProcess);
                }
                destProcess.DateTime = process.DateTime;
                destProcess.Description = process.Description;
                destProcess.ProcessNameId = process.ProcessNameId;
            }
        }
        /// <summary>
        /// Same upsert for strip steps, copying the process name and step fields as plain values,
        /// not as links to other copied rows.
        /// </summary>
        private async Task BackupCsStepsAsync()
        {
            var controlStripSteps = qcDataEntitiesSource.ControlStripSteps;
            foreach (var controlStripStep in controlStripSteps)
            {
                var css = await qcDataEntitiesDest.ControlStripSteps.FirstOrDefaultAsync(p => p.Id == controlStripStep.Id);
                if (css == null)
                {
                    css = new ControlStripStep();
                    css.Id = controlStripStep.Id;
                    qcDataEntitiesDest.ControlStripSteps.Add(css);
                }
                css.ControlStripId = controlStripStep.ControlStripId;
                css.NPR = controlStripStep.NPR;
                css.ProcessName = controlStripStep.ProcessName;
                css.ProcessStep = controlStripStep.ProcessStep;
                css.StepName = controlStripStep.StepName;
            }
        }
        /// <summary>
        /// Same upsert for strip limits, copying the lower and upper action and control values and
        /// the spread limit for each step.
        /// </summary>
        private async Task BackupCsLimitsAsync()
        {
            var controlStripLimits = qcDataEntitiesSource.ControlStripLimits;
            foreach (var controlStripLimit in controlStripLimits)
            {
                var csl = await qcDataEntitiesDest.ControlStripLimits.FirstOrDefaultAsync(p => p.Id == controlStripLimit.Id);
                if (csl == null)
                {
                    csl = new ControlStripLimit();
                    csl.Id = controlStripLimit.Id;
                    qcDataEntitiesDest.ControlStripLimits.Add(csl);
                }
                csl.ControlStripId = controlStripLimit.ControlStripId;
                csl.Step = controlStripLimit.Step;

                csl.LAction = controlStripLimit.LAction;
                csl.LControl = controlStripLimit.LControl;
                csl.UAction = controlStripLimit.UAction;
                csl.UControl = controlStripLimit.UControl;
                csl.SpreadLimit = controlStripLimit.SpreadLimit;
            }
        }
        /// <summary>
        /// Same upsert for adjustment sources. It runs before the adjustment factors that carry
        /// AdjustmentSourceId.
        /// </summary>
        private async Task BackupAdjustmentSourcesAsync()
        {
            var adjustmentSources = qcDataEntitiesSource.AdjustmentSources;
            foreach (var adjustmentSource in adjustmentSources)
            {
                var s = await qcDataEntitiesDest.AdjustmentSources.FirstOrDefaultAsync(p => p.Id == adjustmentSource.Id);
                if (s == null)
                {
                    s = new AdjustmentSource();
                    s.Id = adjustmentSource.Id;
                    qcDataEntitiesDest.AdjustmentSources.Add(s);
                }
                s.ControlStripId = adjustmentSource.ControlStripId;
                s.AdjustName = adjustmentSource.AdjustName;
                s.DateTime = adjustmentSource.DateTime;
                s.Description = adjustmentSource.Description;
            }
        }
        /// <summary>
        /// Same upsert for adjustment factors, per step and colour channel.
        /// </summary>
        private async Task BackupAdjustmentFactorsAsync()
        {
            var adjustmentFactors = qcDataEntitiesSource.AdjustmentFactors;
            foreach (var adjustmentFactor in adjustmentFactors)
            {
                var s = await qcDataEntitiesDest.AdjustmentFactors.FirstOrDefaultAsync(p => p.Id == adjustmentFactor.Id);
                if (s == null)
                {
                    s = new AdjustmentFactor();
                    s.Id = adjustmentFactor.Id;
                    qcDataEntitiesDest.AdjustmentFactors.Add(s);
                }
                s.Blue = adjustmentFactor.Blue;
                s.Red = adjustmentFactor.Red;
                s.Green = adjustmentFactor.Green;
                s.Density = adjustmentFactor.Density;
                s.Step = adjustmentFactor.Step;
                s.AdjustmentSourceId = adjustmentFactor.AdjustmentSourceId;
            }
        }
        /// <summary>
        /// Same upsert for aims sources. This table carries the most links: control strip, variant,
        /// adjustment source, site detail, reference offsets source and reference strips source.
        /// </summary>
        private async Task BackupAimsSourcesAsync()
        {
            var aimsSources = qcDataEntitiesSource.AimsSources;
            foreach (var aimsSource in aimsSources)
            {
                var s = await qcDataEntitiesDest.AimsSources.FirstOrDefaultAsync(p => p.Id == aimsSource.Id);
                if (s == null)
                {
                    s = new AimsSource();
                    s.Id = aimsSource.Id;
                    qcDataEntitiesDest.AimsSources.Add(s);
                }
                s.ControlStripId = aimsSource.ControlStripId;
                s.ControlStripVariantId = aimsSource.ControlStripVariantId;
                s.AdjustmentSourceId = aimsSource.AdjustmentSourceId;
                s.Aim = aimsSource.Aim;
                s.Code = aimsSource.Code;
                s.Comment = aimsSource.Comment;
                s.DateTime = aimsSource.DateTime;
                s.ExpiryDate = aimsSource.ExpiryDate;
                s.SiteDetailId = aimsSource.SiteDetailId;
                s.DateSent = aimsSource.DateSent;
                s.RefOffsetsSourceId = aimsSource.RefOffsetsSourceId;
                s.RefStripsSourceId = aimsSource.RefStripsSourceId;
            }
        }
        /// <summary>
        /// Same upsert for aims, which are linked to their source through AimsSourceId.
        /// </summary>
        private async Task BackupAimsAsync()
        {
            var aims = qcDataEntitiesSource.Aims;
            foreach (var aim in aims)
            {
                var s = await qcDataEntitiesDest.Aims.FirstOrDefaultAsync(p => p.Id == aim.Id);
                if (s == null)
                {
                    s = new Aim();
                    s.Id = aim.Id;
                    qcDataEntitiesDest.Aims.Add(s);
                }
                s.Blue = aim.Blue;
                s.AimsSourceId = aim.AimsSourceId;
                s.Chemistry = aim.Chemistry;
                s.Density = aim.Density;
                s.Green = aim.Green;
                s.Red = aim.Red;
                s.Step = aim.Step;
            }
        }
        /// <summary>
        /// Same upsert for reference strip sources, copying the densitometer id and the average as
        /// stored.
        /// </summary>
        private async Task BackupRefStripsSourcesAsync()
        {
            var refStripsSources = qcDataEntitiesSource.RefStripsSources;
            foreach (var refStripsSource in refStripsSources)
            {
                var s = await qcDataEntitiesDest.RefStripsSources.FirstOrDefaultAsync(p => p.Id == refStripsSource.Id);
                if (s == null)
                {
                    s = new RefStripsSource();
                    s.Id = refStripsSource.Id;
                    qcDataEntitiesDest.RefStripsSources.Add(s);
                }

                s.Average = refStripsSource.Average;
                s.Code = refStripsSource.Code;
                s.ControlStripId = refStripsSource.ControlStripId;
                s.DateTime = refStripsSource.DateTime;
                s.DensitometerId = refStripsSource.DensitometerId;
            }
        }
        /// <summary>
        /// Same upsert for reference offset sources, linked to a strip and a strip variant.
        /// </summary>
        private async Task BackupRefOffsetsSourcesAsync()
        {
            var refOffsetsSources = qcDataEntitiesSource.RefOffsetsSources;
            foreach (var refOffsetsSource in refOffsetsSources)
            {
                var s = await qcDataEntitiesDest.RefOffsetsSources.FirstOrDefaultAsync(p => p.Id == refOffsetsSource.Id);
                if (s == null)
                {
                    s = new RefOffsetsSource();
                    s.Id = refOffsetsSource.Id;
                    qcDataEntitiesDest.RefOffsetsSources.Add(s);
                }
                s.Code = refOffsetsSource.Code;
                s.ControlStripId = refOffsetsSource.ControlStripId;
                s.DateTime = refOffsetsSource.DateTime;
                s.ControlStripVariantId = refOffsetsSource.ControlStripVariantId;
            }
        }
        /// <summary>
        /// Same upsert for reference offsets, per step and colour channel, under
        /// RefOffsetsSourceId.
        /// </summary>
        private async Task BackupReferenceOffsetsAsync()
        {
            var referenceOffsets = qcDataEntitiesSource.ReferenceOffsets;
            foreach (var referenceOffset in referenceOffsets)
            {
                var s = await qcDataEntitiesDest.ReferenceOffsets.FirstOrDefaultAsync(p => p.Id == referenceOffset.Id);
                if (s == null)
                {
                    s = new ReferenceOffset();
                    s.Id = referenceOffset.Id;
                    qcDataEntitiesDest.ReferenceOffsets.Add(s);
                }
                s.Blue = referenceOffset.Blue;
                s.Density = referenceOffset.Density;
                s.Green = referenceOffset.Green;
                s.Red = referenceOffset.Red;
                s.Step = referenceOffset.Step;
                s.RefOffsetsSourceId = referenceOffset.RefOffsetsSourceId;
            }
        }
        /// <summary>
        /// Same upsert for reference strips, per step and colour channel, under RefStripsSourceId.
        /// </summary>
        private async Task BackupReferenceStripsAsync()
        {
            var referenceStrips = qcDataEntitiesSource.ReferenceStrips;
            foreach (var referenceStrip in referenceStrips)
            {
                var s = await qcDataEntitiesDest.ReferenceStrips.FirstOrDefaultAsync(p => p.Id == referenceStrip.Id);
                if (s == null)
                {
                    s = new ReferenceStrip();
                    s.Id = referenceStrip.Id;
                    qcDataEntitiesDest.ReferenceStrips.Add(s);
                }
                s.Blue = referenceStrip.Blue;
                s.Density = referenceStrip.Density;
                s.Green = referenceStrip.Green;
                s.Red = referenceStrip.Red;
                s.Step = referenceStrip.Step;
                s.RefStripsSourceId = referenceStrip.RefStripsSourceId;
            }
        }
        /// <summary>
        /// Same upsert for site details, copying the timestamp, key and name.
        /// </summary>
        private async Task BackupSiteDetailsAsync()
        {
            var siteDetails = qcDataEntitiesSource.SiteDetails;
            foreach (var siteDetail in siteDetails)
            {
                var site = await qcDataEntitiesDest.SiteDetails.FirstOrDefaultAsync(p => p.Id == siteDetail.Id);
                if (site == null)
                {
                    site = new SiteDetail();
                    site.Id = siteDetail.Id;
                    qcDataEntitiesDest.SiteDetails.Add(site);
                }
                site.DateTime = siteDetail.DateTime;
                site.Key = siteDetail.Key;
                site.Name = siteDetail.Name;
            }
        }
        /// <summary>
        /// Unlike the other copy methods, the source rows are loaded into a list first. The whole
        /// lab table is read before any destination lookup begins.
        /// </summary>
        private async Task BackupLabDetailsAsync()
        {
            var labDetails = qcDataEntitiesSource.LabDetails.ToList();
            foreach (var labDetail in labDetails)
            {
                var lab = await qcDataEntitiesDest.LabDetails.FirstOrDefaultAsync(p => p.Id == labDetail.Id);
                if (lab == null)
                {
                    lab = new LabDetail();
                    lab.Id = labDetail.Id;
                    qcDataEntitiesDest.LabDetails.Add(lab);
                }
                lab.AgentId = labDetail.AgentId;
                lab.ContactName = labDetail.ContactName;
                lab.DateSent = labDetail.DateSent;
                lab.DateTime = labDetail.DateTime;
                lab.Email = labDetail.Email;
                lab.Fax = labDetail.Fax;
                lab.GetAllData = labDetail.GetAllData;
                lab.LabAddress = labDetail.LabAddress;
                lab.LabGroupId = labDetail.LabGroupId;
                lab.LabId = labDetail.LabId;
                lab.LabName = labDetail.LabName;
                lab.Phone = labDetail.Phone;
                lab.SiteDetailId = labDetail.SiteDetailId;
                lab.expiryDate = labDetail.expiryDate;
                lab.Response = labDetail.Response;
                lab.licenseType = labDetail.licenseType;
                lab.regCode = labDetail.regCode;
                lab.regSender = labDetail.regSender;
            }
        }
        /// <summary>
        /// Same upsert for equipment, copying the Process value along with its link ids and
        /// descriptive fields.
        /// </summary>
        private async Task BackupEquipmentsAsync()
        {
            var equipments = qcDataEntitiesSource.Equipments;
            foreach (var equipment in equipments)
            {
                var equip = await qcDataEntitiesDest.Equipments.FirstOrDefaultAsync(p => p.Id == equipment.Id);
                if (equip == null)
                {
                    equip = new Equipment();
                    equip.Id = equipment.Id;
                    qcDataEntitiesDest.Equipments.Add(equip);
                }
                equip.AimsSourceId = equipment.AimsSourceId;
                equip.ControlStripId = equipment.ControlStripId;
                equip.LabDetailId = equipment.LabDetailId;
                equip.Model = equipment.Model;
                equip.NPR = equipment.NPR;
                equip.Name = equipment.Name;

                equip.Process = equipment.Process;
            }
        }
        /// <summary>
        /// Same upsert for results sources, including the status, score, hidden flag and the
        /// equipment and aims source links.
        /// </summary>
        private async Task BackupResultsSourcesAsync()
        {
            var resultsSources = qcDataEntitiesSource.ResultsSources;
            foreach (var resultsSource in resultsSources)
            {
                var source = await qcDataEntitiesDest.ResultsSources.FirstOrDefaultAsync(p => p.Id == resultsSource.Id);
                if (source == null)
                {
                    source = new ResultsSource();
                    source.Id = resultsSource.Id;
                    qcDataEntitiesDest.ResultsSources.Add(source);
                }
                source.AimsSourceId = resultsSource.AimsSourceId;
                source.Comment = resultsSource.Comment;
                source.DateEntered = resultsSource.DateEntered;
                source.DateSent = resultsSource.DateSent;
                source.DateTime = resultsSource.DateTime;
                source.Diagnostic = resultsSource.Diagnostic;
                source.EquipmentId = resultsSource.EquipmentId;
                source.Hidden = resultsSource.Hidden;
                source.Score = resultsSource.Score;
                source.Status = resultsSource.Status;

            }
        }
        /// <summary>
        /// Same upsert for results, whose values are copied per step and colour channel under
        /// ResultsSourceId.
        /// </summary>
        private async Task BackupResultsAsync()
        {
            var results = qcDataEntitiesSource.Results;
            foreach (var sourceResult in results)
            {
                var result = await qcDataEntitiesDest.Results.FirstOrDefaultAsync(p => p.Id == sourceResult.Id);
                if (result == null)
                {
                    result = new Result();
                    result.Id = sourceResult.Id;
                    qcDataEntitiesDest.Results.Add(result);
                }
                result.RBlue = sourceResult.RBlue;
                result.RDensity = sourceResult.RDensity;
                result.RGreen = sourceResult.RGreen;
                result.RRed = sourceResult.RRed;
                result.Step = sourceResult.Step;
                result.ResultsSourceId = sourceResult.ResultsSourceId;
            }
        }
        /// <summary>
        /// Same upsert for calculations, copying both the C-prefixed and D-prefixed channel values
        /// for each step.
        /// </summary>
        private async Task BackupCalculationsAsync()
        {
            var calculations = qcDataEntitiesSource.Calculations;
            foreach (var calculation in calculations)
            {
                var calc = await qcDataEntitiesDest.Calculations.FirstOrDefaultAsync(p => p.Id == calculation.Id);
                if (calc == null)
                {
                    calc = new Calculation();
                    calc.Id = calculation.Id;
                    qcDataEntitiesDest.Calculations.Add(calc);
                }
                calc.CBlue = calculation.CBlue;
                calc.CDensity = calculation.CDensity;
                calc.CGreen = calculation.CGreen;
                calc.CRed = calculation.CRed;
                calc.DBlue = calculation.DBlue;
                calc.DDensity = calculation.DDensity;
                calc.DGreen = calculation.DGreen;
                calc.DRed = calculation.DRed;
                calc.Step = calculation.Step;
                calc.ResultsSourceId = calculation.ResultsSourceId;
            }
        }
        /// <summary>
        /// Writes every pending change in the destination context. Any exception is caught and
        /// reported as false, so each stage decides whether to commit or roll back from this result
        /// alone. The cause of the failure is not passed on.
        /// </summary>
        private async Task<bool> SaveAsync()
        {
            try
            {
                await qcDataEntitiesDest.SaveChangesAsync();
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Handlers run synchronously inside the backup, so a slow handler delays the next step.
        /// The method is virtual, so a subclass can change how progress is reported.
        /// </summary>
        protected virtual void OnProgress(int i, string message)
        {
            progress?.Invoke(this, new BackupProgress { message = message, progress = i });

        }
        /// <summary>
        /// Either context may still be null if NewFile or BackUp never ran, hence the
        /// null-conditional calls.
        /// </summary>
        public void Dispose()
        {
            qcDataEntitiesSource?.Dispose();
            qcDataEntitiesDest?.Dispose();
        }
    }
}
