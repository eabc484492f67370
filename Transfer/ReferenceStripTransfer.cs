/*
 * Holds one step's density, red, green and blue values as nullable decimals, linked by
 * RefStripsSourceId to a strips set.
 */
using System;

namespace Transfer
{
    public class ReferenceStripTransfer
    {
        #region ReferenceStrip Columns

        public Guid Id { get; set; }
        public Guid RefStripsSourceId { get; set; }
        public short Step { get; set; }
        public decimal? Density { get; set; }
        public decimal? Red { get; set; }
        public decimal? Green { get; set; }
        public decimal? Blue { get; set; }

        #endregion ReferenceStrip Columns
    }
}
