using System;

namespace UserVerify
{
    /// <summary>
    /// The outcome of a key check, as the key-entry control hands it on.
    /// </summary>
    public class LicenseSetting
    {
        public bool IsValid { get; set; }
        public string Key { get; set; } = string.Empty;
        public DateOnly ExpiryDate { get; set; }
        public byte Labs { get; set; }
    }
}
