/*
 * Stores one step's offset values, overall density and red, green and blue, for a
 * reference-offsets source.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ReferenceOffset
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    /// <summary>
    /// DECIMAL(6,3) keeps three decimal places and at most three integer digits, so values span
    /// -999.999 to 999.999.
    /// </summary>
    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Density { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Red { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Green { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? Blue { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid RefOffsetsSourceId { get; set; }

    public RefOffsetsSource? RefOffsetsSource { get; set; }
}
