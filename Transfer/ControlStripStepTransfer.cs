/*
 * Names one step of a control strip and pairs it with a process step number, process name and NPR
 * text.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Transfer
{
    public class ControlStripStepTransfer
    {
        #region ControlStripStep Columns

        public Guid Id { get; set; }
        public Guid ControlStripId { get; set; }
        /// <summary>
        /// All three strings must be non-empty to pass DataAnnotations validation.
        /// </summary>
        [Required]
        public string StepName { get; set; }
        public short ProcessStep { get; set; }
        [Required]
        public string ProcessName { get; set; }
        [Required]
        public string NPR { get; set; }

        #endregion ControlStripStep Columns
    }
}
