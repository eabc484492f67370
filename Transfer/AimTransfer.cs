/*
 * Holds target density, red, green, blue and chemistry values for one step of the aims set named
 * by AimsSourceId.
 */
using System;

namespace Transfer
{
    public class AimTransfer
    {
        #region Aim Columns

        public Guid Id { get; set; }
        public Guid AimsSourceId { get; set; }
        public short Step { get; set; }
        /// <summary>
        /// Each of the five values may be null on its own.
        /// </summary>
        public double? Density { get; set; }
        public double? Red { get; set; }
        public double? Green { get; set; }
        public double? Blue { get; set; }
        public double? Chemistry { get; set; }

        #endregion Aim Columns
    }
}
