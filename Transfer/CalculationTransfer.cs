/*
 * Holds two sets of decimal density, red, green and blue figures, C and D prefixed, for one step
 * of a results source.
 */
using System;

namespace Transfer
{
    public class CalculationTransfer
    {
        #region Calculation Columns

        public Guid Id { get; set; }
        public Guid ResultsSourceId { get; set; }
        public short Step { get; set; }
        /// <summary>
        /// Each of the eight decimals may be null on its own.
        /// </summary>
        public decimal? CDensity { get; set; }
        public decimal? CRed { get; set; }
        public decimal? CGreen { get; set; }
        public decimal? CBlue { get; set; }
        public decimal? DDensity { get; set; }
        public decimal? DRed { get; set; }
        public decimal? DGreen { get; set; }
        public decimal? DBlue { get; set; }

        #endregion Calculation Columns
    }
}
