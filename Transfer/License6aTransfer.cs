/*
 * Property-only carrier for license key, email, site, limits and expiry.
 */
using System;

namespace Transfer;

public class License6aTransfer
{
    public string License { get; set; }
    
    public string Email { get; set; }

    public Guid SiteId { get; set; }
    
    public int LabLimit { get; set; }
    
    public int InstallLimit { get; set; }
    
    /// <summary>
    /// Nullable, so an expiry may be absent.
    /// </summary>
    public DateTime? Expiry { get; set; }
}
