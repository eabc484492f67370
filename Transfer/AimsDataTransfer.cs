/*
 * Bundles a site Guid with a list of aims source Guids; either may be null.
 */
using System;
using System.Collections.Generic;

namespace Transfer
{
    public class AimsDataTransfer
    {
        public Guid? SiteId { get; set; }
        public List<Guid>? AimsSourceIds { get; set; }
    }
}
