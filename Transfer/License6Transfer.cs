/*
 * Carries a license string with its email, lab and install limits, and an optional expiry date.
 */
using System;

namespace Transfer
{
    public class License6Transfer
    {
        public string License { get; set; }
        public string Email { get; set; }
        public int LabLimit { get; set; }
        public int InstallLimit { get; set; }
        public DateTime? Expiry { get; set; }
    }
}
