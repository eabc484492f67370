/*
 * Saves per-step reference strip densities under a RefStripsSource in the EF Core context.
 * AddOrUpdateRefStrips creates or looks up the source, fills its fields through the shared private
 * UpdateRefStripsSource overload, and then upserts one ReferenceStrip per reading keyed by source
 * id and Step. Changes are only tracked; saving is left to the caller.
 */
using Microsoft.EntityFrameworkCore;
using DataValues.Observables;
namespace NET6Data;

public static class ReferenceStripUpdate
{
    public static async Task<Guid?> AddOrUpdateRefStrips(QCDataEntities qcDataEntities, Guid? refStripId, IList<DensityReading>? referenceStripReading,
        Guid controlStripId, string code, DateTime dateTime)
    {
        if (referenceStripReading == null)
            return null;
        // The densitometer id and average are always passed as null, so updating an existing
        // source clears any values it held for them.
        Guid refStripsSourceId = refStripId is null ? await AddRefStripsSource(qcDataEntities, controlStripId,null, code, dateTime, null) 
            : await UpdateRefStripsSource(qcDataEntities, refStripId.Value, controlStripId, null, code, dateTime, null);
        await AddUpdateReferenceStrips(qcDataEntities, referenceStripReading, refStripsSourceId);
        return refStripsSourceId;
    }

    private static async Task<Guid> UpdateRefStripsSource(QCDataEntities qcDataEntities, Guid id, Guid controlStripId, Guid? densitometerId, string code, DateTime dateTime, byte? average)
    {
        // An unknown id throws instead of falling back to an add.
        var refStripsSource = await qcDataEntities.RefStripsSources.FirstOrDefaultAsync(p => p.Id == id) ??throw new Exception("Item not found");
        UpdateRefStripsSource(refStripsSource, controlStripId, densitometerId, code, dateTime, average);
        return refStripsSource.Id;
    }

    private static async Task<Guid> AddRefStripsSource(QCDataEntities qcDataEntities, Guid controlStripId, 
        Guid? densitometerId,
        string code, DateTime dateTime, byte? average)
    {
        // Only the Id is set here; the remaining fields are filled after the entity is added,
        // which still reaches the database because EF Core reads the tracked values at save time.
        var refStripsSource = new RefStripsSource
        {
            Id = Guid.NewGuid(),
        };
        await qcDataEntities.RefStripsSources.AddAsync(refStripsSource);
        UpdateRefStripsSource(refStripsSource, controlStripId, densitometerId, code, dateTime, average);
        return refStripsSource.Id;
    }

    private static async Task AddUpdateReferenceStrips(QCDataEntities qcDataEntities, IList<DensityReading> referenceStripReading, Guid refStripsSourceId)
    {
        foreach (var densityResult in referenceStripReading)
        {
            // One query per reading; matched rows are updated in place, unmatched ones are added,
            // and stored steps with no reading are left as they are.
            var referenceStrip = await qcDataEntities.ReferenceStrips.FirstOrDefaultAsync(p => 
                p.RefStripsSourceId == refStripsSourceId && p.Step == densityResult.Step);
            if (referenceStrip == null)
            {
                referenceStrip = new ReferenceStrip
                {
                    Id = Guid.NewGuid(),
                    RefStripsSourceId = refStripsSourceId,
                    Step = densityResult.Step
                };
                qcDataEntities.ReferenceStrips.Add(referenceStrip);
            }
            referenceStrip.Blue = densityResult.BDensityValue;
            referenceStrip.Green = densityResult.GDensityValue;
            referenceStrip.Red = densityResult.RDensityValue;
            referenceStrip.Density = densityResult.DDensityValue;
        }
    }

    /// <summary>
    /// Shared by the add and update paths, so both write the same set of fields.
    /// </summary>
    private static void UpdateRefStripsSource(RefStripsSource refStripsSource, Guid controlStripId, Guid? densitometerId,
        string code, DateTime dateTime, byte? average)
    {
        refStripsSource.Code = code;
        refStripsSource.ControlStripId = controlStripId;
        refStripsSource.DensitometerId = densitometerId;
        refStripsSource.DateTime = dateTime;
        refStripsSource.Average = average;
    }

}
