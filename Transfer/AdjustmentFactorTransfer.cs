/*
 * Holds one step's density and red, green and blue adjustment values, linked by AdjustmentSourceId
 * to a source row.
 */
using System;

namespace Transfer
{
    public class AdjustmentFactorTransfer
    {
        #region AdjustmentFactor Columns

        public Guid Id { get; set; }
        public short Step { get; set; }
        /// <summary>
        /// Any of these four values may be null on its own.
        /// </summary>
        public double? Density { get; set; }
        public double? Red { get; set; }
        public double? Green { get; set; }
        public double? Blue { get; set; }
        public Guid AdjustmentSourceId { get; set; }

        #endregion AdjustmentFactor Columns
    }
}
