/*
 * Describes one dated, coded set of reference offsets for a control strip and, optionally, for one
 * of its variants.
 */
using System;

namespace Transfer
{
    public class RefOffsetsSourceTransfer
    {
        #region RefOffsetsSource Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        public Guid? ControlStripVariantId { get; set; }
        public DateTime DateTime { get; set; }
        public string Code { get; set; }

        #endregion RefOffsetsSource Columns
    }
}
