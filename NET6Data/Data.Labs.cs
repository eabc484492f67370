/*
 * Reads lab and equipment details from the database and maps them into the shared data types. Each
 * method opens its own entity context from GetEntity and disposes it when it returns, so no state
 * is shared between calls. Field mapping happens inside the query projections. A site's name is
 * looked up with a second query on the same context.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections;
using DataValues.Interfaces;

namespace NET6Data
{
    public partial class Data : IData
    {
        public async Task<EquipmentDetails> GetEquipmentDetails(Guid resultid)
        {
            using QCDataEntities entity = GetEntity();
            // Resolves the equipment, lab, aim and control strip through the result source's
            // navigation properties in one query, and returns null when no result source has this
            // id.
            return await entity.ResultsSources.Where(p => p.Id == resultid).Select(p => new EquipmentDetails(p.EquipmentId, p.AimsSource.ControlStripId, p.AimsSourceId) 
            {
                LabName = p.Equipment.LabDetail.LabName,
                Name = p.Equipment.Name,
                Type = p.Equipment.NPR,
                Aim = p.AimsSource.Aim,
                ControlStripName = p.AimsSource.ControlStrip.Name
            }).FirstOrDefaultAsync();
        }

        public async Task<LabData> GetLab(Guid id)
        {
            using QCDataEntities entity = GetEntity();
            LabData lab = await entity.LabDetails.Where(p => p.Id == id).Select(p => new LabData()
            {
                Id = p.Id,
                Name = p.LabName,
                Address = p.LabAddress,
                Email = p.Email,
                Contact = p.ContactName,
                LabGroupId = p.LabGroupId,
                SiteId = p.SiteDetailId,
            }).FirstOrDefaultAsync();
            // Site owner is fetched only when the lab exists and is linked to a site; otherwise
            // SiteOwner keeps its default.
            if (lab != null && lab.SiteId != null)
            {
                lab.SiteOwner = await entity.SiteDetails.Where(p => p.Id == lab.SiteId).Select(p => p.Name).FirstOrDefaultAsync();
            }

            return lab;
        }

        public async Task<KeyValuePair<Guid,string>> GetLabName(Guid labId)
        {
            using QCDataEntities entity = GetEntity();
            var lab = await entity.LabDetails.Where(p => p.Id == labId).Select(p => new {p.Id, p.LabName }).FirstOrDefaultAsync();
            // Unlike GetLab, which returns null, a missing lab here is reported by throwing.
            if (lab == null)
                throw new NullReferenceException("Invalid lab");

            return new KeyValuePair<Guid, string>(lab.Id, lab.LabName);
        }

        public async Task<IList<LabData>> GetLabs(int maxLabs = 0)
        {
            await using QCDataEntities entity = GetEntity();
            // Labs with an empty or null name or address are left out, and the rest are sorted by
            // name before any trimming.
            List<LabData> labs = await entity.LabDetails.Where(p => !string.IsNullOrEmpty(p.LabName) && !string.IsNullOrEmpty(p.LabAddress)).
                Select(p => new LabData()
                {
                    Id = p.Id, Name = p.LabName, Address = p.LabAddress, Email = p.Email, Contact = p.ContactName,
                    LabGroupId = p.LabGroupId, SiteId = p.SiteDetailId,
                }).
                OrderBy(p => p.Name).ToListAsync();

            if (labs != null && labs.Count > 0)
            {
                // Trimming happens in memory after all rows load: with 50 labs and maxLabs 10, the
                // range from index 10 with 40 entries is removed, keeping the first 10 by name.
                // Zero or negative keeps all.
                if (maxLabs > 0 && labs.Count > maxLabs)
                    labs.RemoveRange(maxLabs, labs.Count - maxLabs);

                // One site query runs per lab, awaited one at a time on the shared context.
                foreach (LabData lab in labs)
                {
                    if (lab.SiteId != null)
                        lab.SiteOwner = await entity.SiteDetails.Where(p => p.Id == lab.SiteId).Select(p => p.Name).FirstOrDefaultAsync();
                }
            }

            return labs;
        }
    }
}
