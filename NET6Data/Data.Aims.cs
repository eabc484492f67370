/*
 * Stores and reads density aims for control strips: adjustment sets and their per-step factors,
 * correction-factor sets, reference strips and their readings, and the aims that link them to
 * control strips, variants and lab equipment. Each public method opens its own context through
 * GetEntity and disposes it before returning, so tracked entities never cross calls. Writes stage
 * their changes on that context and end in SaveEntityAsync, whose bool is passed back to the
 * caller. Reads project entity rows into AimData, AimItem, AimDetails, DensityReading or
 * DensitySettingValue. SetupDbData fills the control strip table when it is empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace NET6Data;

public partial class Data
{
    /// <summary>
    /// Adds or updates the adjustment source with the given id, then merges per-step factors into
    /// it. An existing source keeps its original DateTime; only a new one is stamped with
    /// DateTime.Now. Nothing is written until the final SaveEntityAsync call.
    /// </summary>
    public async Task<bool> SaveAdjusts(Guid id, Guid controlStripId, string name, string description, IList<DensitySettingValue> inputValues)
    {
        await using var dataEntities = GetEntity();
        var source = await dataEntities.AdjustmentSources.FirstOrDefaultAsync(p => p.Id == id);
        if (source == null)
        {
            source = new AdjustmentSource
            {
                Id = id,
                DateTime = DateTime.Now,
            };

            dataEntities.AdjustmentSources.Add(source);

        }
        source.AdjustName = name;
        source.ControlStripId = controlStripId;
        source.Description = description;
        // Loaded once, before the merge, so factors added in this call are not in the list; two
        // inputs with the same new step are therefore both added.
        var factors = await dataEntities.AdjustmentFactors.Where(p => p.AdjustmentSourceId == id).ToListAsync();

        if (factors.Any())
        {
            foreach (var densitySettingValue in inputValues)
            {
                // Factors are matched by Step alone. Stored factors whose step is missing from
                // inputValues are left in place, not removed.
                var factor = factors.FirstOrDefault(p => p.Step == densitySettingValue.Step);
                if (factor == null)
                {
                    dataEntities.AdjustmentFactors.Add(AdjustAssign(densitySettingValue, source.Id));
                }
                else
                {               
                    // Channels map B to Blue, G to Green, R to Red and D to Density, the same
                    // mapping AdjustAssign uses for new rows.
                    factor.Blue = densitySettingValue.BDensityValue;
                    factor.Green = densitySettingValue.GDensityValue;
                    factor.Red = densitySettingValue.RDensityValue;
                    factor.Density = densitySettingValue.DDensityValue;
                }
            }
        }
        else
        {
            // No stored factors yet, so each input becomes a new row under source.Id, which is set
            // for both new and existing sources.
            foreach (var values in inputValues)
                dataEntities.AdjustmentFactors.Add(AdjustAssign(values, source.Id));
        }

        return await SaveEntityAsync(dataEntities, nameof(SaveAdjusts));
    }

    /// <summary>
    /// Builds a ReferenceOffset row for one step of a correction-factor set, with a fresh Guid on
    /// each call.
    /// </summary>
    private static ReferenceOffset OffsetAssign(DensitySettingValue densitySettingValue, Guid offsetSourceId)
    {
        return new ReferenceOffset
        {
            Id = Guid.NewGuid(),
            Step = densitySettingValue.Step,
            RefOffsetsSourceId = offsetSourceId,
            Blue = densitySettingValue.BDensityValue,
            Green = densitySettingValue.GDensityValue,
            Red = densitySettingValue.RDensityValue,
            Density = densitySettingValue.DDensityValue
        };
    }
    /// <summary>
    /// Builds a new AdjustmentFactor for one step, with a fresh Guid, linked to the given
    /// adjustment source.
    /// </summary>
    private static AdjustmentFactor AdjustAssign(DensitySettingValue densitySettingValue, Guid adjustmentSourceId)
    {
        return new AdjustmentFactor
        {
            Id = Guid.NewGuid(),
            Step = densitySettingValue.Step,
            AdjustmentSourceId = adjustmentSourceId,
            Blue = densitySettingValue.BDensityValue,
            Green = densitySettingValue.GDensityValue,
            Red = densitySettingValue.RDensityValue,
            Density = densitySettingValue.DDensityValue
        };
    }

    /// <summary>
    /// Maps each correction-factor set of the variant from its id to its Code; an unknown variant
    /// gives an empty dictionary.
    /// </summary>
    public async Task<Dictionary<Guid, string>> GetOffsetsAsync(Guid variantId)
    {
        await using var dataEntities = GetEntity();
        return await
            dataEntities.RefOffsetsSources.Where(p => p.ControlStripVariantId == variantId).ToDictionaryAsync(g => g.Id, g => g.Code);
    }

    /// <summary>
    /// Returns the Aim text of every aim that uses the given adjustment source, or an empty list
    /// when none does.
    /// </summary>
    public async Task<List<string>> GetAdjustOffsetAimsAsync(Guid id)
    {
        await using var dataEntities = GetEntity();
        return await dataEntities.AimsSources
            .Where(p => p.AdjustmentSourceId == id)
            .Select(p => p.Aim)
            .ToListAsync();

    }

    /// <summary>
    /// Same lookup as GetAdjustOffsetAimsAsync, but matches aims on their correction-factor set
    /// (RefOffsetsSourceId).
    /// </summary>
    public async Task<List<string>> GetCorrFactorsAimsAsync(Guid id)
    {
        await using var dataEntities = GetEntity();
        return await dataEntities.AimsSources.Where(p => p.RefOffsetsSourceId == id).Select(p => p.Aim)
            .ToListAsync();
    }

    /// <summary>
    /// Same lookup again, matching aims on the reference strip they use.
    /// </summary>
    public async Task<List<string>> GetReferenceAimsAsync(Guid id)
    {
        await using var dataEntities = GetEntity();
        return await
            dataEntities.AimsSources
            .Where(p => p.RefStripsSourceId == id)
            .Select(p => p.Aim)
            .ToListAsync();        
    }

    /// <summary>
    /// Returns false without saving when no adjustment source has this id; otherwise returns the
    /// save result.
    /// </summary>
    public async Task<bool> DeleteAdjust(Guid id)
    {
        await using var dataEntities = GetEntity();
        var source = await dataEntities.AdjustmentSources.FirstOrDefaultAsync(p => p.Id == id);
        if (source == null)
        {
            return false;
        }
        dataEntities.AdjustmentSources.Remove(source);

        return await SaveEntityAsync(dataEntities, nameof(DeleteAdjust));
    }

    /// <summary>
    /// Deletes a correction-factor set; its ReferenceOffsets rows go with it by cascade.
    /// </summary>
    public async Task<bool> DeleteFactors(Guid id)
    {
        await using var dataEntities = GetEntity();
        var source = await dataEntities.RefOffsetsSources.FirstOrDefaultAsync(p => p.Id == id);
        if (source == null)
        {
            return false;
        }
        dataEntities.RefOffsetsSources.Remove(source);
        return await SaveEntityAsync(dataEntities, nameof(DeleteFactors));
    }

    /// <summary>
    /// Saves a reference strip on its own; a null refStripId adds a new one. Returns its id, or
    /// null when the save fails.
    /// </summary>
    public async Task<Guid?> SaveReferenceStrip(Guid controlStripId, Guid? refStripId, string code, IList<DensityReading> referenceStripReading)
    {
        await using var dataEntities = GetEntity();
        // The helper stages the add or update on this context and returns the strip's id; nothing
        // reaches the store until the save below.
        var refStripsSourceId = await ReferenceStripUpdate.AddOrUpdateRefStrips(dataEntities, refStripId, referenceStripReading, controlStripId, code, DateTime.Now);
        // The id is handed back only when the save succeeds, so callers can test for null to
        // detect failure.
        return await SaveEntityAsync(dataEntities, nameof(SaveReferenceStrip)) ? refStripsSourceId : null;
    }

    /// <summary>
    /// Deletes a reference strip and its readings; one that an aim still uses is not deleted.
    /// </summary>
    public async Task<bool> DeleteReferenceStrip(Guid refStripId)
    {
        await using var dataEntities = GetEntity();
        // Returns false when the strip does not exist; otherwise the outcome is whatever
        // SaveEntityAsync reports.
        var source = await dataEntities.RefStripsSources.FirstOrDefaultAsync(p => p.Id == refStripId);
        if (source == null)
        {
            return false;
        }
        dataEntities.RefStripsSources.Remove(source);
        return await SaveEntityAsync(dataEntities, nameof(DeleteReferenceStrip));
    }

    /// <summary>
    /// Maps each reference strip of one control strip from its id to its Code.
    /// </summary>
    public async Task<Dictionary<Guid, string>> GetReferencesAsync(Guid csId)
    {
        await using var dataEntities = GetEntity();
        return
            await dataEntities.RefStripsSources.Where(p => p.ControlStripId == csId)
            .ToDictionaryAsync(g => g.Id, g => g.Code);
    }

    /// <summary>
    /// Synchronous read of every control strip, queried in Name order and mapped from id to Name.
    /// </summary>
    public Dictionary<Guid, string> GetControlStrips()
    {
        using var dataEntities = GetEntity();
        return
            dataEntities.ControlStrips.OrderBy(p => p.Name)
                .ToDictionary(p => p.Id, p => p.Name);
    }

    /// <summary>
    /// Returns 1 when control strips already exist, 0 when the empty table was seeded from
    /// dataFile, and -1 when seeding fails or any exception is thrown.
    /// </summary>
    public async Task<int> SetupDbData(string dataFile)
    {
        //check for database
        try
        {
            // Assigned before the context is created, and also used as the seed source below.
            DataManager.DataFile = dataFile;
            await using var dataEntities = GetEntity();

            //check for control strip table
            var count = await dataEntities.ControlStrips.CountAsync();
            if (count == 0)
            {
                _logger.LogInformation("No control strips found");
                var allCsData = new AddControlStripData();
                // Seeding runs only on an empty table, so calling this at every start does not add
                // strips twice.
                return await allCsData.AddControlStripsAsync(DataManager.DataFile)
                    ? 0
                    : -1;
            }
            return 1;
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "Error occurred while counting control strips");
            return -1;
        }
    }
    /// <summary>
    /// Lists the aims whose control strip has the given NPR, loading the strip and variant
    /// navigations eagerly so the mapping below needs no further queries.
    /// </summary>
    public async Task<List<AimData>> GetAimsAsync(string npr)
    {
        var aimData = new List<AimData>();
        await using var dataEntities = GetEntity();
        var aims = await dataEntities.AimsSources
            .Where(p => p.ControlStrip.NPR == npr)
            .Include(aimsSource => aimsSource.ControlStripVariant)
            .Include(aimsSource => aimsSource.ControlStrip)
            .ToListAsync();

        foreach (var source in aims)
        {
            // Aims with a variant carry its name and id; aims without one get an empty Variant and
            // a null VariantId.
            if (source.ControlStripVariant != null)
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = source.ControlStripVariant.Name,
                    VariantId = source.ControlStripVariantId
                });
            }
            else if (source.ControlStrip != null)
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = string.Empty,
                    VariantId = null
                });
            }
        }
        return aimData;
    }

    /// <summary>
    /// Synchronous; enumerating the query runs it, and the rows are keyed by aim id in Aim order.
    /// </summary>
    public Dictionary<Guid, AimItem> GetAllAims()
    {
        var list = new Dictionary<Guid, AimItem>();
        using var dataEntities = GetEntity();
        var aims = dataEntities.AimsSources
        .Include(p => p.ControlStrip).Include(p => p.ControlStripVariant)
        .OrderBy(p => p.Aim);
        foreach (var source in aims)
        {
            // A variant whose name is null or whitespace is treated as no variant, so the AimItem
            // gets a null variant name.
            if (source.ControlStripVariant == null || string.IsNullOrWhiteSpace(source.ControlStripVariant.Name))
            {
                list.Add(source.Id, new AimItem(source.Id, source.Aim, source.ControlStrip.Name, null));
            }
            else
            {
                list.Add(source.Id, new AimItem(source.Id, source.Aim, source.ControlStrip.Name, source.ControlStripVariant.Name));
            }
        }
        return list;

    }
    /// <summary>
    /// Same mapping as GetAllAims, limited to one control strip.
    /// </summary>
    public Dictionary<Guid, AimItem> GetAims(Guid csid)
    {
        
        var list = new Dictionary<Guid, AimItem>();

        // An empty id returns the empty dictionary without opening a context.
        if (csid == Guid.Empty)
        {
            return list;
        }
        using var dataEntities = GetEntity();
        var aims = dataEntities.AimsSources  
            .Include(p => p.ControlStrip).Include(p => p.ControlStripVariant)
            .Where(p => p.ControlStripId == csid)
            .OrderBy(p => p.Aim);

        foreach (var source in aims)
        {         
          
            if (source.ControlStripVariant == null || string.IsNullOrWhiteSpace(source.ControlStripVariant.Name))
            {
                list.Add(source.Id, new AimItem(source.Id, source.Aim, source.ControlStrip.Name, null));
            }
            else
            {
                list.Add(source.Id, new AimItem(source.Id, source.Aim, source.ControlStrip.Name, source.ControlStripVariant.Name));
            }
           
        }
        return list;
    }

    /// <summary>
    /// Entries look like "LabName: EquipmentName".
    /// </summary>
    public IList<string> GetAimsUsers(Guid aimId)
    {
        // One entry is added for each equipment linked to the aim, so an aim with no equipment
        // gives an empty list.
        IList<string> list = new List<string>();

        if (aimId == Guid.Empty)
        {
            return list;
        }
        using var dataEntities = GetEntity();
        var sources = dataEntities.AimsSources
            .Include(p => p.Equipments)
            .ThenInclude(p => p.LabDetail)
            .Where(p => p.Id == aimId);
        foreach (var source in sources)
        {
            foreach (var equipment in source.Equipments)
            {
                list.Add(equipment.LabDetail.LabName + ": " + equipment.Name);
            }
        }
        return list;
    }
    /// <summary>
    /// Finds every aim that shares a control strip with the given aim, the given aim included,
    /// using two queries: one for the strip id and one for the aims.
    /// </summary>
    public async Task<List<AimData>> GetSimilarAimsAsync(Guid aimId)
    {
        var aimData = new List<AimData>();
        await using var dataEntities = GetEntity();
        var id = await dataEntities.AimsSources
            .Where(p => p.Id == aimId)
            .Select(p => p.ControlStripId)
            .FirstOrDefaultAsync();
        // An empty control strip id ends the search with an empty list before the second query
        // runs.
        if (id == Guid.Empty)
        {
            return aimData;
        }
        var aims = await dataEntities.AimsSources
            .Where(p => p.ControlStrip.Id == id)
            .Include(aimsSource => aimsSource.ControlStripVariant)
            .Include(aimsSource => aimsSource.ControlStrip)
            .ToListAsync();

        foreach (var source in aims)
        {
            // Same mapping as GetAimsAsync, except that aims without a variant are always added
            // here.
            if (source.ControlStripVariant != null)
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = source.ControlStripVariant.Name,
                    VariantId = source.ControlStripVariantId
                });
            }
            else
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = string.Empty,
                    VariantId = null
                });
            }
        }
        return aimData;
    }

    /// <summary>
    /// Lists the aims of one control strip with the same AimData mapping, in no set order.
    /// </summary>
    public async Task<List<AimData>> GetCsAimsAsync(Guid csId)
    {
        var aimData = new List<AimData>();
        await using var dataEntities = GetEntity();
        var aims = await dataEntities.AimsSources
            .Include(p => p.ControlStrip).Include(p => p.ControlStripVariant)
            .Where(p => p.ControlStrip.Id == csId).ToListAsync();

        foreach (var source in aims)
        {
            if (source.ControlStripVariant != null)
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = source.ControlStripVariant.Name,
                    VariantId = source.ControlStripVariantId
                });
            }
            else
            {
                aimData.Add(new AimData
                {
                    Aim = source.Aim,
                    Id = source.Id,
                    ControlStrip = source.ControlStrip.Name,
                    CsId = source.ControlStripId,
                    Variant = string.Empty,
                    VariantId = null
                });
            }
        }
        return aimData;
    }

    /// <summary>
    /// Returns null when no aim has this id; otherwise copies its linked ids and its control
    /// strip's NPR, which is why ControlStrip is included.
    /// </summary>
    public async Task<AimDetails?> GetAimAsync(Guid aimId)
    {
        await using var dataEntities = GetEntity();
        var source = await dataEntities.AimsSources
            .Include(p => p.ControlStrip)
            .FirstOrDefaultAsync(p => p.Id == aimId);

        if (source == null)
        {
            return null;
        }

        return new AimDetails
        {
            AdjustmentId = source.AdjustmentSourceId,
            NPR = source.ControlStrip.NPR,
            Aim = source.Aim,
            Code = source.Code,
            ControlstripId = source.ControlStripId,
            RefOffsetSourceID = source.RefOffsetsSourceId,
            RefStripSourceID = source.RefStripsSourceId,
            ControlStripVariantID = source.ControlStripVariantId,
        };
    }
    /// <summary>
    /// Reads the stored per-step readings of one aim, ascending by Step; an unknown aim gives an
    /// empty array.
    /// </summary>
    public DensityReading[] GetAimResult(Guid aimsId)
    {
        var controlInputs = new List<DensityReading>();
        using var dataEntities = GetEntity();
        var results = dataEntities.Aims.Where(p => p.AimsSourceId == aimsId).OrderBy(p=>p.Step);
        foreach (var result in results)
        {
            controlInputs.Add(new DensityReading
            {
                Step = result.Step,
                BDensityValue = result.Blue,
                GDensityValue = result.Green,
                RDensityValue = result.Red,
                DDensityValue = result.Density
            });
        }
        return controlInputs.ToArray();
    }
    /// <summary>
    /// Checks that the reference strip exists first; when it does not, the result is an empty array
    /// rather than null.
    /// </summary>
    public async Task<DensityReading[]> GetReferenceStripResultAsync(Guid refsourceId)
    {
        var controlInputs = new List<DensityReading>();
        await using var dataEntities = GetEntity();
        var refStripsSource = await dataEntities.RefStripsSources.FirstOrDefaultAsync(p => p.Id == refsourceId);
        if (refStripsSource != null)
        {
            var results = dataEntities.ReferenceStrips.Where(p => p.RefStripsSourceId == refStripsSource.Id)
                .OrderBy(s => s.Step);
            foreach (var result in results)
            {
                controlInputs.Add(new DensityReading
                {
                    Step = result.Step,
                    BDensityValue = result.Blue,
                    GDensityValue = result.Green,
                    RDensityValue = result.Red,
                    DDensityValue = result.Density
                });
            }
        }

        return controlInputs.ToArray();
    }

    /// <summary>
    /// Reads a reference strip as DensitySettingValue items in Step order, each labelled with the
    /// StepName of the matching step on the strip's control strip.
    /// </summary>
    public async Task<IList<DensitySettingValue>> GetReferenceStripAsync(Guid refstripId)
    {
        var controlInputs = new List<DensitySettingValue>();
        await using var dataEntities = GetEntity();
        var refStripsSource = await dataEntities.RefStripsSources.FirstOrDefaultAsync(p => p.Id == refstripId);
        if (refStripsSource != null)
        {
            var results = dataEntities.ReferenceStrips.Where(p => p.RefStripsSourceId == refStripsSource.Id)
                .OrderBy(s => s.Step);
            foreach (var result in results)
            {
                // The constructor takes red, green, blue, density after the step, unlike the B, G,
                // R, D property order used elsewhere in this class.
                controlInputs.Add(new DensitySettingValue(result.Step, result.Red, result.Green, result.Blue, result.Density));
                // Only a query definition; it runs inside the loop below, once per FirstAsync
                // call.
                var controlStripResults = dataEntities.ControlStripInputs.Where(p => p.ControlStripId == refStripsSource.ControlStripId);
                // Walks every value collected so far, not just the new one, so a strip with 3
                // steps issues 1 + 2 + 3 = 6 step-name queries.
                foreach (var value in controlInputs)
                {
                    // FirstAsync throws InvalidOperationException when the control strip has no
                    // input with this step.
                    var controlStripResult = await
                        controlStripResults.Where(p => p.Step == value.Step)
                        .FirstAsync();
                    value.Parameter =controlStripResult.StepName;
                }
                
            }
        }

        return controlInputs.ToArray();
    }
}
