/*
 * Names one variant of a control strip and gives it Index and Sort numbers; of its checks, only
 * Name can fail validation.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Transfer
{
    public class ControlStripVariantTransfer
    {
        #region ControlStripVariant Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        [Required]
        public int Index { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public int Sort { get; set; }

        #endregion ControlStripVariant Columns
    }
}
