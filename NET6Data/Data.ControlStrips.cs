using Microsoft.EntityFrameworkCore;
using Transfer;
using DataValues;
using DataValues.Interfaces;
using DataValues.Records;
using DataValues.Observables;
using Microsoft.Extensions.Logging;

namespace NET6Data
{
    public partial class Data : IData
    {

        /// <summary>
        /// Returns the results for one control strip sorted by DisplayOrder. An unknown csId
        /// gives an empty list, not null.
        /// </summary>
        public async Task<List<ControlResult>> GetControlResultsAsync(Guid csId)
        {

            // The context is disposed when the method returns, so every query must finish with
            // ToListAsync before that.
            await using QCDataEntities myDBContext = GetEntity();

            // get control results matching index passed in
            return await myDBContext.ControlStripResults
                .Where(p => p.ControlStrip.Id == csId)
                .OrderBy(o => o.DisplayOrder)
                .Select(g => new ControlResult
                (//step, param, dispOrder, red, green, blue, density
                    g.Step,
                    g.Parameter,
                    g.DisplayOrder,
                    g.Red,
                    g.Green,
                    g.Blue,
                    g.Density
                )
            ).ToListAsync();
        }


        /// <summary>
        /// Lists every strip as a summary. AsNoTracking is used because the items are built new and
        /// nothing is saved back.
        /// </summary>
        public async Task<IList<ControlStripItem>> GetControlStripsAsync()
        {

            await using QCDataEntities myDBContext = GetEntity();

            // get control strip summaries
            return await myDBContext.ControlStrips
                .AsNoTracking()
                .Select(p => new ControlStripItem
                (
                    p.Id,
                    p.Manufacturer,
                    p.Name,
                    p.NPR,
                    p.Description,
                    p.Index,
                    p.Aim,
                    p.Reference,
                    p.Instructions
                )
            ).ToListAsync();
        }


        /// <summary>
        /// Matches on RefOffsetsSourceId, so every step of the factor comes back, ordered by Step;
        /// an unknown id gives an empty list.
        /// </summary>
        public async Task<IList<DensitySettingValue>> GetDensitySettingsForFactorIdAsync(Guid factorId)
        {

            using QCDataEntities myDBContext = GetEntity();

            // get density settings for reference offset factor or display order factor
            return await myDBContext.ReferenceOffsets
                .Where(p => p.RefOffsetsSourceId == factorId)
                .OrderBy(o => o.Step)
                .Select(g => new DensitySettingValue
                (
                    g.Step,
                    g.Red,
                    g.Green,
                    g.Blue,
                    g.Density
                )
            ).ToListAsync();
        }


        public async Task<IList<DensitySettingValue>?> GetDensitySettingsForVariantIdAsync(Guid variantId)
        {

            using QCDataEntities myDBContext = GetEntity();

            // get variant matching variantId
            ControlStripVariant? variant = await myDBContext.ControlStripVariants.Include(p => p.RefOffsetsSources)
                .FirstOrDefaultAsync(p => p.Id == variantId);

            // only continue when the variant has reference offset sources
            if (variant?.RefOffsetsSources is not null)
            {
                // factor id for variantId
                var offsetId = variant.RefOffsetsSources.FirstOrDefault()?.Id;

                // Only the variant's first source is used. When it has none, offsetId is null,
                // nothing equals it and an empty array comes back
                // rather than null, so null means only that the variant or its sources were not
                // found.
                return await myDBContext.ReferenceOffsets
                    .Where(p => p.RefOffsetsSourceId == offsetId)
                    .OrderBy(o => o.Step)
                    .Select(g => new DensitySettingValue
                    (
                        g.Step,
                        g.Red,
                        g.Green,
                        g.Blue,
                        g.Density
                    )
                ).ToArrayAsync();
            }
            else
            {
                // Callers must tell this null (no variant or no sources) apart from an empty list
                // (no offsets stored).
                return null;
            }

        }


        public async Task<IList<DensitySettingValue>?> GetDensitySettingsForResultIdAsync(Guid resultId)
        {

            using QCDataEntities myDBContext = GetEntity();

            //get densitysettingvalues for resultid
            var settingValues = await myDBContext.ReferenceOffsets
                .Where(p => p.Id == resultId)
                .OrderBy(o => o.Step)
                .Select(g => new DensitySettingValue
                (
                    g.Step,
                    g.Red,
                    g.Green,
                    g.Blue,
                    g.Density
                )
            ).ToArrayAsync();

            // Copies the array into a collection expression, so the method never returns null even
            // though its signature allows it; a result with no offsets gives an empty list.
            return [.. settingValues];
        }

    }
}
