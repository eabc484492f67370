/*
 * Saves per-step reference offsets for a control strip, optionally tied to a variant, into the EF
 * Core context. AddOrUpdateRefOffsets picks or creates the RefOffsetsSource, then walks the
 * readings and upserts one ReferenceOffset per Step under that source. Nothing is saved here;
 * added and edited entities stay tracked until the caller's SaveChanges.
 */
using Microsoft.EntityFrameworkCore;
using DataValues.Observables;
namespace NET6Data;

public static class ReferenceOffsets
{
    public static async Task<Guid?> AddOrUpdateRefOffsets(QCDataEntities qcDataEntities, Guid? refOffsetId, IList<DensityReading>? referenceOffsetsReading,
        Guid controlStripId, Guid? variantId, string code, DateTime dateTime)
    {
        // With no readings, neither the source nor any offset is touched, and null comes back.
        if (referenceOffsetsReading == null)
        {
            return null;
        }
        // Only null selects a new source here, so Guid.Empty goes to the update path and throws
        // unless a row with that id exists.
        var refOffsetSourceId = refOffsetId is null ? await AddRefOffsetsSource(qcDataEntities, controlStripId, variantId, code, dateTime) 
            : await UpdateRefOffsetsSource(qcDataEntities, refOffsetId.Value, controlStripId, variantId, code, dateTime);
        await AddOrUpdateRefOffsets(qcDataEntities, refOffsetSourceId, referenceOffsetsReading);
        return refOffsetSourceId;
    }

    private static async Task<Guid> AddRefOffsetsSource(QCDataEntities qcDataEntities, Guid controlStripId, Guid? variantId,
        string code, DateTime dateTime)
    {
        var refOffset = new RefOffsetsSource()
        {
            Id = Guid.NewGuid(),
            Code = code,
            ControlStripId = controlStripId,
            ControlStripVariantId = variantId,
            DateTime = dateTime
        };
        await qcDataEntities.RefOffsetsSources.AddAsync(refOffset);
        return refOffset.Id;
    }
    private static async Task<Guid> UpdateRefOffsetsSource(QCDataEntities qcDataEntities, Guid id, 
        Guid controlStripId, Guid? variantId, string code, DateTime dateTime)
    {
        var refOffset = await qcDataEntities.RefOffsetsSources.FirstOrDefaultAsync(p => p.Id == id) ?? throw new Exception("Invalid id"); 
        refOffset.Code = code;
        refOffset.ControlStripId = controlStripId;
        // A null variantId clears any variant set before.
        refOffset.ControlStripVariantId = variantId;
        refOffset.DateTime = dateTime;
        return refOffset.Id;
    }

    private static async Task AddOrUpdateRefOffsets(QCDataEntities qcDataEntities, Guid refOffsetSourceId, IList<DensityReading> referenceOffsetsReading)
    {
        foreach (var densityReading in referenceOffsetsReading)
        {
            // For example, readings for steps 1, 2 and 3 against a saved source holding steps 1
            // and 2 update those two rows and add a new one for step 3.
            var refOffset = await qcDataEntities.ReferenceOffsets.FirstOrDefaultAsync(p => 
                p.RefOffsetsSourceId == refOffsetSourceId && p.Step == densityReading.Step);
            if (refOffset == null)
            {
                refOffset = new ReferenceOffset
                {
                    Id = Guid.NewGuid(),
                    RefOffsetsSourceId = refOffsetSourceId,
                    Step = densityReading.Step
                };
                qcDataEntities.ReferenceOffsets.Add(refOffset);
            }
            UpdateOffset(refOffset, densityReading);
        }
    }

    private static void UpdateOffset(ReferenceOffset refOffset, DensityReading densityReading)
    {
        // The B, G, R and D density values map to Blue, Green, Red and Density.
        refOffset.Blue = densityReading.BDensityValue;
        refOffset.Green = densityReading.GDensityValue;
        refOffset.Red = densityReading.RDensityValue;
        refOffset.Density = densityReading.DDensityValue;
    }
}
