/*
 * Reads license-related values that an installer may have written under the local machine
 * registry, so registration can be pre-filled or locked. CheckRegistry reads one fixed subkey and
 * falls back to a second when the first has no values. It then picks six named values by
 * case-insensitive name, leaving null for any that is absent. GetRegItems re-reads the registry on
 * every call and keeps the last result in _regItems.
 */
using Microsoft.Win32;
using PhotoLabQc.Main;
using System.Collections.Generic;
using System.Linq;

namespace PhotoLabQc.Registration;

public class RegistryData
{

    const string AppName = "PhotoLabQc";
    const string IPSLoc = @"SOFTWARE\RalmeRa\PhotoLabQc";
    const string DSLoc = @"SOFTWARE\LanreNex\PhotoLabQc";

    #region Intergation keys
    const string version = "Version";
    const string license = "License";
    const string email = "email";
    const string processor = "Processor";
    const string controlstrip = "ControlStrip";
    const string labname = "LabName";
    #endregion

    RegistryItems _regItems;

    public RegistryData() { }

    public RegistryItems GetRegItems() => _regItems = CheckRegistry();

    static RegistryItems CheckRegistry()
    {
        // Records which subkey supplied the values; it switches to the fallback label whenever the
        // first location has no values, even if the second is empty too.
        var ownerKey = "local";
        var allRegItems = AllRegItems(IPSLoc);
        if (!allRegItems.Any()) 
        {
            allRegItems = AllRegItems(DSLoc);
            ownerKey = "IPS";
        }
        // Matching ignores case, so a value named EMAIL still fills user, and each value goes
        // through ToString, so a DWORD 5 becomes the string 5.
        var version = allRegItems.Where(p => string.Equals(p.Key, RegistryData.version, System.StringComparison.CurrentCultureIgnoreCase))
                            .Select(p => p.Value?.ToString()).FirstOrDefault();
        var license = allRegItems.Where(p => string.Equals(p.Key, RegistryData.license, System.StringComparison.CurrentCultureIgnoreCase))
                            .Select(p => p.Value?.ToString()).FirstOrDefault();
        var user = allRegItems.Where(p => string.Equals(p.Key, email, System.StringComparison.CurrentCultureIgnoreCase))
                            .Select(p => p.Value?.ToString()).FirstOrDefault();
        var labname = allRegItems.Where(p => string.Equals(p.Key, RegistryData.labname, System.StringComparison.CurrentCultureIgnoreCase))
                     .Select(p => p.Value?.ToString()).FirstOrDefault();
        var processor = allRegItems.Where(p => string.Equals(p.Key, RegistryData.processor, System.StringComparison.CurrentCultureIgnoreCase))
                            .Select(p => p.Value?.ToString()).FirstOrDefault();
        var controlstrip = allRegItems.Where(p => string.Equals(p.Key, RegistryData.controlstrip, System.StringComparison.CurrentCultureIgnoreCase))
                            .Select(p => p.Value?.ToString()).FirstOrDefault();
        var ris = new RegistryItems
        {
            version = version,
            lic = license,
            user = user,
            lab = labname,
            processor = processor,
            controlstrip = controlstrip,
            Owner = ownerKey
        };
        return ris;

    }

    /// <summary>
    /// A missing subkey gives an empty list, which is what triggers the fallback in CheckRegistry.
    /// OpenSubKey with only a name opens the key read-only.
    /// </summary>
    static IList<(string Key, object? Value)> AllRegItems(string loc)
    {
        IList<(string Key, object? Value)> regItems = [];
        var regKey = Registry.LocalMachine.OpenSubKey(loc);
        if (regKey == null) return regItems;
        var regItemValueNames = regKey.GetValueNames();
        foreach (var regItem in regItemValueNames)
        {
            var objValu = regKey.GetValue(regItem);
            regItems.Add((regItem, objValu));
        }
        return regItems;
    }

    /// <summary>
    /// The same read as AllRegItems, but collected into a dictionary keyed by value name, with an
    /// empty dictionary when the subkey is missing.
    /// </summary>
    Dictionary<string, object> GetRegistryDict(string loc)
    {
        var regKey = Registry.LocalMachine.OpenSubKey(loc);
        if (regKey != null)
        {
            var regItemValueNames = regKey.GetValueNames();
            Dictionary<string, object> regKeyValue = [];
            foreach (var regItem in regItemValueNames)
            {
                var objValu = regKey.GetValue(regItem);
                regKeyValue.Add(regItem, objValu);
            }
            return regKeyValue;
        }
        return [];
    }
}
