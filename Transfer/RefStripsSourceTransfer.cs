/*
 * Describes one dated, coded set of reference strip readings for a control strip, which may also
 * name a densitometer.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Transfer
{
    public class RefStripsSourceTransfer
    {
        #region RefStripsSource Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        public Guid? DensitometerId { get; set; }
        [Required]
        public DateTime DateTime { get; set; }
        /// <summary>
        /// DataAnnotations validation rejects a null or empty Code.
        /// </summary>
        [Required]
        public string Code { get; set; }
        public byte? Average { get; set; }

        #endregion RefStripsSource Columns
    }
}
