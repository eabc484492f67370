/*
 * Describes one piece of lab equipment, with two extra fields beyond its columns that name an aims
 * source and a control strip.
 */
using System;

namespace Transfer
{
    public class EquipmentTransfer
    {
        #region Equipment Columns

        public Guid Id { get; set; }
        public Guid LabDetailId { get; set; }
        public string? Name { get; set; }
        public string? Model { get; set; }
        public string? Process { get; set; }
        public string? NPR { get; set; }

        #endregion Equipment Columns

        #region Not Equipment Columns

        public Guid? AimsSourceId { get; set; }
        /// <summary>
        /// Not nullable, so it stays Guid.Empty until it is set.
        /// </summary>
        public Guid ControlStripId { get; set; }

        #endregion Not Equipment Columns
    }
}
