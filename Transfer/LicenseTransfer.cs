/*
 * Describes a license tied to a site by SiteId, with a name, key, expiry, disabled flag, last
 * date, and short Labs and AgentId values.
 */
using System;

namespace Transfer
{
    public class LicenseTransfer
    {
        public Guid Id { get; set; }
        public DateTime DateTime { get; set; }
        public string? Name { get; set; }
        public string? Key { get; set; }
        public DateTime? ExpiryDate { get; set; }
        public bool? Disabled { get; set; }
        public DateTime? LastDateTime { get; set; }
        public short Labs { get; set; }
        public short AgentId { get; set; }
        public Guid SiteId { get; set; }
    }
}
