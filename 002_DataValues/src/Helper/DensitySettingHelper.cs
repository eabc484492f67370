using DataValues.Observables;

namespace DataValues.Helper;

public static class DensitySettingHelper
{
    /// <summary>
    /// A deep copy, so each list can be edited on its own.
    /// </summary>
    public static IList<DensitySettingValue> CopyDensitySettings(IList<DensitySettingValue> densitySettingValues)
    {
        return densitySettingValues.Select(p => new DensitySettingValue(p)).ToList();
    }
}
