/*
 * Describes one result row of a control strip for a named parameter and step, with display order
 * and density, colour and value text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Transfer
{
    public class ControlStripResultTransfer
    {
        #region ControlStripResult Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        /// <summary>
        /// DataAnnotations validation rejects a null or empty Parameter.
        /// </summary>
        [Required]
        public string Parameter { get; set; }
        public short Step { get; set; }
        public short DisplayOrder { get; set; }
        public string? Density { get; set; }
        public string? Red { get; set; }
        public string? Green { get; set; }
        public string? Blue { get; set; }
        public string? Value { get; set; }

        #endregion ControlStripResult Columns
    }
}
