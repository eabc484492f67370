/*
 * Heads a set of AdjustmentFactor rows for one control strip and carries a timestamp, a name and a
 * description. AimsSource rows can refer back to it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class AdjustmentSource
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStrip")]
    public Guid ControlStripId { get; set; }

    public DateTime DateTime { get; set; }

    [Column(TypeName = "NVARCHAR")]
    public string? AdjustName { get; set; }

    [Column(TypeName = "NVARCHAR")]
    public string? Description { get; set; }

    /// <summary>
    /// Filled through AdjustmentFactor.AdjustmentSourceId, and stays null unless loaded or
    /// assigned.
    /// </summary>
    public ICollection<AdjustmentFactor>? AdjustmentFactors { get; set; }

    public ControlStrip? ControlStrip { get; set; }
    public ICollection<AimsSource>? AimsSources { get; set; }
}
