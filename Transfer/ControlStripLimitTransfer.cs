/*
 * Holds the UControl, UAction, LAction and LControl limits and a spread limit for one step of a
 * control strip; any of them may be null.
 */
using System;

namespace Transfer
{
    public class ControlStripLimitTransfer
    {
        #region ControlStripLimit Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        public byte Step { get; set; }
        public double? UControl { get; set; }
        public double? UAction { get; set; }
        public double? LAction { get; set; }
        public double? LControl { get; set; }
        public double? SpreadLimit { get; set; }

        #endregion ControlStripLimit Columns
    }
}
