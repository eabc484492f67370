/*
 * Bundles an optional site, lab, send date and lab name with lists of equipment and results source
 * Guids.
 */
using System;
using System.Collections.Generic;

namespace Transfer
{
    public class ResultsDataTransfer
    {
        public Guid? SiteId { get; set; }
        public Guid? LabId { get; set; }
        public DateTime? DateSent { get; set; }
        public string? LabName { get; set; }
        public List<Guid>? EquipmentIds { get; set; }
        public List<Guid>? ResultsSourceIds { get; set; }
    }
}
