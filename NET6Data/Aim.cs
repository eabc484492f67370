/*
 * Target values for one step of an AimsSource: density, red, green, blue and chemistry. Each is
 * nullable, so a step can leave any of them out and it is stored as NULL rather than zero.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class Aim
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// A required link to the owning AimsSource, which EF Core matches to the AimsSource navigation
    /// by naming convention.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid AimsSourceId { get; set; }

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

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Chemistry { get; set; }

    public AimsSource? AimsSource { get; set; }
}
