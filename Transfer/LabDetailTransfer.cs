/*
 * Carries a lab's identity and contact text, a dated link to a site, and registration and
 * licensing fields with their sent and expiry dates.
 */
using System;

namespace Transfer
{
    public class LabDetailTransfer
    {
        #region LabDetail Columns

        public Guid Id { get; set; }
        public Guid? SiteDetailId { get; set; }
        /// <summary>
        /// Id and DateTime are the only fields in this class that can't be null.
        /// </summary>
        public DateTime DateTime { get; set; }
        public string? LabId { get; set; }
        public string? LabName { get; set; }
        public string? LabAddress { get; set; }
        public string? Phone { get; set; }
        public string? ContactName { get; set; }
        public string? Email { get; set; }
        public string? Fax { get; set; }

        public DateTime? DateSent { get; set; }
        public string? regCode { get; set; }
        public string? regSender { get; set; }
        public DateTime? expiryDate { get; set; }
        public short? licenseType { get; set; }
        public byte? GetAllData { get; set; }
        /// <summary>
        /// AgentId is a byte here but a short in LicenseTransfer.
        /// </summary>
        public byte? AgentId { get; set; }
        public byte? Response { get; set; }
        public Guid? LabGroupId { get; set; }

        #endregion LabDetail Columns
    }
}
