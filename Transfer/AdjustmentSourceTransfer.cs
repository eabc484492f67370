/*
 * Describes one dated, named adjustment set for the control strip given by ControlStripId; only
 * Description is declared nullable.
 */
using System;

namespace Transfer
{
    public class AdjustmentSourceTransfer
    {
        #region AdjustmentSource Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        public DateTime DateTime { get; set; }
        public string AdjustName { get; set; }
        public string? Description { get; set; }

        #endregion AdjustmentSource Columns
    }
}
