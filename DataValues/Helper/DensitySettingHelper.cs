using DataValues.Observables;

namespace DataValues.Helper;

public static class DensitySettingHelper
{
    /// <summary>
    /// A deep copy of the steps, parameters and channel settings, with no values, so each list can
    /// be read on its own.
    /// </summary>
    public static IList<DensitySettingValue> CopyDensitySettings(IList<DensitySettingValue> densitySettingValues)
    {
        return densitySettingValues.Select(p =>
        {
            var copy = new DensitySettingValue(p);
            copy.Clear();
            return copy;
        }).ToList();
    }
}
