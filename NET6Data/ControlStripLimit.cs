/*
 * Limit values for one step of a control strip: two control bounds, two action bounds and a spread
 * limit. Each is nullable, so a step may leave any of them unset.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ControlStripLimit
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// The ForeignKey attribute names the ControlStrip navigation that this Guid fills.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStrip")]
    public Guid ControlStripId { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? UControl { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? UAction { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? LAction { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? LControl { get; set; }

    [Column(TypeName = "DECIMAL(6,3)")]
    public decimal? SpreadLimit { get; set; }

    public ControlStrip? ControlStrip { get; set; }
}
