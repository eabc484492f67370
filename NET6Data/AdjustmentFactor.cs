/*
 * One row of adjustment values for a single step, with optional density, red, green and blue
 * figures, owned by an AdjustmentSource through AdjustmentSourceId.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class AdjustmentFactor
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Density { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Red { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Green { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Blue { get; set; }

    /// <summary>
    /// This is non-nullable, so every factor must point at a source. EF Core pairs it with the
    /// AdjustmentSource navigation by name.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid AdjustmentSourceId { get; set; }

    public AdjustmentSource? AdjustmentSource { get; set; }
}
