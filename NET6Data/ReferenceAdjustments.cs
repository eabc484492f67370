/*
 * Saves a set of adjustment factors for a control strip into the EF Core context. The public
 * AddOrUpdateAdjusts either creates a new AdjustmentSource or rewrites an existing one, then
 * upserts one AdjustmentFactor per reading, matched by source id and Step. New rows are only
 * tracked through AddAsync or Add, and edits only change tracked entities; nothing here calls
 * SaveChanges, so the caller must save for any of it to persist.
 */
using Microsoft.EntityFrameworkCore;
using DataValues.Observables;
namespace NET6Data;

public static class ReferenceAdjustments
{
    public static async Task<Guid?> AddOrUpdateAdjusts(QCDataEntities qcDataEntities, Guid? adjustId, IList<DensityReading>? referenceAdjustReading,
        Guid controlStripId, string adjustName, string description, DateTime dateTime)
    {
        // A null reading list skips all work, including the source row, and returns null.
        if (referenceAdjustReading == null)
        {
            return null;
        }
        // Both null and Guid.Empty mean a new source; any other id must already exist or the
        // update throws.
        var adjustSourceId = adjustId is null || adjustId == Guid.Empty ? await AddAdjustsSource(qcDataEntities, controlStripId, adjustName, description, dateTime) 
            : await UpdateAdjustsSource(qcDataEntities, adjustId.Value, controlStripId, adjustName, description, dateTime);
        await AddOrUpdateAdjusts(qcDataEntities, adjustSourceId, referenceAdjustReading);
        return adjustSourceId;
    }

    private static async Task<Guid> AddAdjustsSource(QCDataEntities qcDataEntities, Guid controlStripId, string adjustName,
        string description, DateTime dateTime)
    {
        var adjustSource = new AdjustmentSource()
        {
            Id = Guid.NewGuid(),
            ControlStripId = controlStripId,
            AdjustName = adjustName,
            Description = description,
            DateTime = dateTime
        };
        await qcDataEntities.AdjustmentSources.AddAsync(adjustSource);
        return adjustSource.Id;
    }
    private static async Task<Guid> UpdateAdjustsSource(QCDataEntities qcDataEntities, Guid id,  Guid controlStripId, string adjustName,
        string description, DateTime dateTime)
    {
        // Not finding the id throws a plain Exception rather than adding a new row.
        var adjustSource = await qcDataEntities.AdjustmentSources.FirstOrDefaultAsync(p => p.Id == id) ?? throw new Exception("Invalid id"); 
        adjustSource.ControlStripId = controlStripId;
        adjustSource.AdjustName = adjustName;
        adjustSource.Description = description;
        adjustSource.DateTime = dateTime;
        return adjustSource.Id;
    }

    private static async Task AddOrUpdateAdjusts(QCDataEntities qcDataEntities, Guid adjustSourceId, IList<DensityReading> referenceAdjustReading)
    {
        foreach (var densityReading in referenceAdjustReading)
        {
            // Each step costs one database query, and entities added but not yet saved are not
            // seen by it, so two readings with the same Step can both add a row.
            var adjustFactor = await qcDataEntities.AdjustmentFactors.FirstOrDefaultAsync(p => 
                p.AdjustmentSourceId == adjustSourceId && p.Step == densityReading.Step);
            if (adjustFactor == null)
            {
                adjustFactor = new AdjustmentFactor
                {
                    Id = Guid.NewGuid(),
                    AdjustmentSourceId = adjustSourceId,
                    Step = densityReading.Step
                };
                qcDataEntities.AdjustmentFactors.Add(adjustFactor);
            }
            UpdateAdjust(adjustFactor, densityReading);
        }
    }

    private static void UpdateAdjust(AdjustmentFactor adjustFactor, DensityReading densityReading)
    {
        adjustFactor.Blue = densityReading.BDensityValue;
        adjustFactor.Green = densityReading.GDensityValue;
        adjustFactor.Red = densityReading.RDensityValue;
        adjustFactor.Density = densityReading.DDensityValue;
    }
}
