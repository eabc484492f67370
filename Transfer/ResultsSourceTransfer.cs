/*
 * Describes one results entry: the equipment and aims source it uses, its time, comment, status,
 * score, entered and sent dates, hidden flag and diagnostic text.
 */
using System;

namespace Transfer
{
    public class ResultsSourceTransfer
    {
        #region ResultsSource Columns

        public Guid Id { get; set; }
        /// <summary>
        /// Both links are non-nullable Guids.
        /// </summary>
        public Guid EquipmentId { get; set; }
        public Guid AimsSourceId { get; set; }
        public DateTime DateTime { get; set; }
        public string? Comment { get; set; }
        public byte? Status { get; set; }
        public int? Score { get; set; }
        public DateTime? DateEntered { get; set; }
        public DateTime? DateSent { get; set; }
        public byte? Hidden { get; set; }
        public string? Diagnostic { get; set; }

        #endregion ResultsSource Columns
    }
}
