/*
 * Property-only carrier pairing license key and email with app version, host name, MAC addresses
 * and hardware identifier.
 */
using System;

namespace Transfer;

public class License6bTransfer
{
    public string License { get; set; }
    
    public string Email { get; set; }

    /// <summary>
    /// Nullable here, unlike SiteId in License6aTransfer.
    /// </summary>
    public Guid? SiteId { get; set; }
    
    public string AppVersion { get; set; }
    
    public string HostName { get; set; }
    
    public string MacAddresses { get; set; }
    
    public string HardwareGuid { get; set; }
    
    public int LabLimit { get; set; }
    
    public DateTime? Expiry { get; set; }
}
