/*
 * Holds one step's RDensity, RRed, RGreen and RBlue decimals for the results source named by
 * ResultsSourceId; each may be null.
 */
using System;

namespace Transfer
{
    public class ResultTransfer
    {
        #region Result Columns

        public Guid Id { get; set; }
        public Guid ResultsSourceId { get; set; }
        public short Step { get; set; }
        public decimal? RDensity { get; set; }
        public decimal? RRed { get; set; }
        public decimal? RGreen { get; set; }
        public decimal? RBlue { get; set; }

        #endregion Result Columns
    }
}
