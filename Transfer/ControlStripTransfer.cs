/*
 * Describes a control strip: its index, manufacturer, NPR, name, byte settings and optional text
 * fields.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Transfer
{
    public class ControlStripTransfer
    {
        #region ControlStrip Columns

        public Guid Id { get; set; }
        [Required]
        public int Index { get; set; }
        [Required]
        public string Manufacturer { get; set; }
        [Required]
        public string NPR { get; set; }
        [Required]
        public string Name { get; set; }
        public string? Description { get; set; }
        [Required]
        public byte Reference { get; set; }
        [Required]
        public byte Aim { get; set; }
        public byte? ReversOffsets { get; set; }
        public byte? Hidden { get; set; }
        public string? Instructions { get; set; }
        public string? Category { get; set; }

        #endregion ControlStrip Columns
    }
}
