/*
 * Read-only queries that each open their own context from GetEntity, project matching rows into
 * value objects, and dispose the context once the awaited query finishes. They fetch a result's
 * calculation D values, aims used by no result or equipment, results older than a date, and the
 * distinct aims and codes of a control strip. No state is kept between calls.
 */
using DataValues;
using DataValues.Interfaces;
using Microsoft.EntityFrameworkCore;
using Transfer;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Collections.Generic;
using DataValues.Observables;
namespace NET6Data;
    public partial class Data : IData
    {
        /// <summary>
        /// The calculations of a result, from its D columns.
        /// </summary>
        /// <param name="resultId">Id of the result</param>
        /// <returns>The calculated values of each step</returns>
        public async Task<IList<DensitySettingValue>> GetDensitySettingValuesAsync(Guid resultId)
        {
            using var context = GetEntity();

            // No ordering is applied, so steps come back in database order; the array is empty
            // when no calculation matches.
            return await context.Calculations.Where(p => p.ResultsSourceId == resultId)
                .Select(p => new DensitySettingValue(p.Step, p.DRed, p.DGreen, p.DBlue, p.DDensity)).ToArrayAsync();
        }
        public async Task<IList<OldAimData>> GetOldAimsAsync()
        {
            await using var context = GetEntity();

            // An aim is returned only when no result source and no equipment refers to it.
            return await context.AimsSources.Where(p => !p.ResultsSources.Any() && !p.Equipments.Any())
                .Select(p => new OldAimData() { Aim = p.Aim, Id = p.Id, DateTime = p.DateTime }).ToListAsync();
        }
        public async Task<IList<OldData>> GetOldResultsAsync(DateTime dateTime)
        {
            await using var context = GetEntity();

            // The comparison is strict, so results stamped exactly at dateTime are excluded; the
            // oldest come first.
            return await context.ResultsSources.Include(p => p.AimsSource).Include(p => p.Equipment).Where(p => p.DateTime < dateTime)
                .OrderBy(p => p.DateTime).Select(p => new OldData() { LabName = p.Equipment.LabDetail.LabName, DateTime = p.DateTime,EquipmentName = p.Equipment.Name, Aim = p.AimsSource.Aim, Id = p.Id }).ToListAsync();


        }

        
        public async Task<List<AimVariant>> GetControlStripAimsAsync(Guid controlStripId)
        {
            using var context = GetEntity();
            // Distinct is applied to the projected values, so aims sources sharing the same aim
            // and variant appear once.
            return await context.AimsSources.Where(p => p.ControlStripId == controlStripId).Select(p => new AimVariant(p.Aim, controlStripId, p.ControlStripVariantId)).Distinct().ToListAsync();
        }
        public async Task<List<CodeVariant>> GetControlStripCodesAsync(Guid controlStripId)
        {
            using var context = GetEntity();
            // Uses the same filter as the aims query, but keeps code and variant pairs.
            return await context.AimsSources.Where(p => p.ControlStripId == controlStripId).Select(p => new CodeVariant(p.Code, p.ControlStripVariantId)).Distinct().ToListAsync();
        }
    }
