using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using DataValues;
using DataValues.Interfaces;

namespace NET6Data
{
    /// <summary>
    /// Application database call methods.
    /// </summary>
    public partial class Data
    {
        /// <summary>
        /// Get all Lab data
        /// </summary>
        /// <param name="maxLabs">how many Labs</param>
        /// <returns>A list Lab data transfer</returns>
        public async Task<IList<LabData>> GetLabsAsync(int maxLabs)
        {
            try
            {
                await using QCDataEntities context = GetEntity();
                // Take is applied after the projection and with no OrderBy, so which labs fill the
                // limit is left to the database. A zero maxLabs gives an empty list, and the count
                // logged is what came back, not the total.
                List<LabData> labs = await context.LabDetails
                    .Select(p => new LabData
                    {
                        Id = p.Id,
                        Name = p.LabName,
                        Address = p.LabAddress,
                        Email = p.Email,
                        Contact = p.ContactName,
                        LabGroupId = p.LabGroupId,
                        SiteId = p.SiteDetailId
                    }).Take(maxLabs).ToListAsync();
                // The database name is read from the same context, so this must run before the
                // context is disposed at the end of the block.
                _logger.LogInformation($"Retrieved labs from db: {labs.Count} from {context.Database.GetDbConnection().Database}");
                return labs;
            }
            catch (Exception)
            {
                // Rethrowing with a bare throw keeps the original stack trace, so callers see the
                // database fault itself.
                throw;
            }
        }

        /// <summary>
        /// Get results sources for one piece of equipment
        /// </summary>
        /// <param name="equipmentId">Equipment the results sources belong to</param>
        /// <returns>List of ResultsSourceData ordered by date</returns>
        public async Task<List<ResultsSourceData>> GetResultsSourcesByEquipmentAsync(Guid equipmentId)
        {
            await using QCDataEntities context = GetEntity();
            // Only Id and Hidden are projected, so the included AimsSource is never loaded.
            // Sources sharing a DateTime have no fixed order among themselves.
            return await context.ResultsSources
                .Include(static p => p.AimsSource)
                .Where(p => p.EquipmentId == equipmentId)
                .OrderBy(static p => p.DateTime)
                .Select(static p => new ResultsSourceData
                {
                    Id = p.Id,
                    Hidden = p.Hidden == 1,
                })
                .ToListAsync();
        }
    }
}
