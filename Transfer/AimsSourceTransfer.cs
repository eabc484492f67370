/*
 * Describes one aims set for a control strip, with optional Guid links to a site, variant,
 * reference strips, reference offsets and adjustment source, plus expiry and sent dates.
 */
using System;

namespace Transfer
{
    public class AimsSourceTransfer
    {
        #region AimsSource Columns

        public Guid Id { get; set; }
        public Guid? SiteDetailId { get; set; }
        /// <summary>
        /// Of the links, ControlStripId is the only one that can't be null.
        /// </summary>
        public Guid ControlStripId { get; set; }
        public Guid? ControlStripVariantId { get; set; }
        public Guid? RefStripsSourceId { get; set; }
        public Guid? RefOffsetsSourceId { get; set; }
        public Guid? AdjustmentSourceId { get; set; }
        public DateTime DateTime { get; set; }
        public string? Aim { get; set; }
        public string? Code { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public string? Comment { get; set; }
        public DateTime? DateSent { get; set; }

        #endregion AimsSource Columns
    }
}
