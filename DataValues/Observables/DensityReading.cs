/*
 * Four nullable densities of one step with no change notices; ChartData turns them into plotted
 * points and aim values.
 */
namespace DataValues.Observables;

/// <summary>
/// The four densities of one control-strip step.
/// </summary>
public class DensityReading
{
    public DensityReading()
    {
    }

    /// <summary>
    /// The arguments run blue, green, red, density, the reverse of the colour order in
    /// DensitySettingValue's constructors.
    /// </summary>
    public DensityReading(decimal? blue, decimal? green, decimal? red, decimal? density)
    {
        BDensityValue = blue;
        GDensityValue = green;
        RDensityValue = red;
        DDensityValue = density;
    }

    public short Step { get; set; }
    public decimal? RDensityValue { get; set; }
    public decimal? GDensityValue { get; set; }
    public decimal? BDensityValue { get; set; }
    public decimal? DDensityValue { get; set; }
}
