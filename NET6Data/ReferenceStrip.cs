/*
 * Stores one step's density and red, green and blue values on a reference strip, belonging to a
 * reference-strips source.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ReferenceStrip
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [ForeignKey(nameof(RefStripsSource))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid RefStripsSourceId { get; set; }

    /// <summary>
    /// SMALLINT limits the step to -32768 through 32767.
    /// </summary>
    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    /// <summary>
    /// Nullable, so a step may omit density or any colour channel.
    /// </summary>
    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Density { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Red { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Green { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Blue { get; set; }

    public RefStripsSource? RefStripsSource { get; set; }
}
