/*
 * Describes one input step of a control strip: its display order, step name, and density, colour
 * and value entries held as strings.
 */
using System;

namespace Transfer
{
    public class ControlStripInputTransfer
    {
        #region ControlStripInput Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        /// <summary>
        /// Step is a byte, so it runs from 0 to 255.
        /// </summary>
        public byte Step { get; set; }
        public short DisplayOrder { get; set; }
        public string? StepName { get; set; }
        public string? Density { get; set; }
        public string? Red { get; set; }
        public string? Green { get; set; }
        public string? Blue { get; set; }
        public string? Value { get; set; }

        #endregion ControlStripInput Columns
    }
}
