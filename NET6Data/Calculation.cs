/*
 * Calculated figures for one step of a ResultsSource, in a C group and a D group. Each group has
 * density, red, green and blue values, and all of them are nullable.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class Calculation
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// A required foreign key that EF Core links to the ResultsSource navigation by convention. A
    /// source can own one row per Step, but nothing here makes Step unique within a source.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ResultsSourceId { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? CDensity { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? CRed { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? CGreen { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? CBlue { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? DDensity { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? DRed { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? DGreen { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? DBlue { get; set; }

    public ResultsSource? ResultsSource { get; set; }
}
