/*
 * Holds one step's density, red, green and blue offset values, linked by RefOffsetsSourceId to an
 * offsets set.
 */
using System;

namespace Transfer
{
    public class ReferenceOffsetTransfer
    {
        #region ReferenceOffset Columns

        public Guid Id { get; set; }
        public short Step { get; set; }
        /// <summary>
        /// These are doubles, unlike the decimals in ReferenceStripTransfer; each may be null.
        /// </summary>
        public double? Density { get; set; }
        public double? Red { get; set; }
        public double? Green { get; set; }
        public double? Blue { get; set; }
        public Guid RefOffsetsSourceId { get; set; }

        #endregion ReferenceOffset Columns
    }
}
