/*
 * Entity for one reference-strip source row, keyed by a GUID stored as UNIQUEIDENTIFIER, linked to
 * a required control strip and an optional densitometer, and parent to its aims sources and
 * per-step reference strips.
 */
#pragma warning disable CA1707 // Identifiers should not contain underscores
using System.ComponentModel.DataAnnotations.Schema;
namespace NET6Data;

public class RefStripsSource
{
    [Column(TypeName = "UNIQUEIDENTIFIER")] public Guid Id { get; set; }

    [ForeignKey(nameof(ControlStrip))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ControlStripId { get; set; }

    [ForeignKey(nameof(Densitometer))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid? DensitometerId { get; set; }

    public DateTime DateTime { get; set; }

    public string? Code { get; set; }

    /// <summary>
    /// Nullable byte, so either 0 to 255 or absent.
    /// </summary>
    public byte? Average { get; set; }

    public ICollection<AimsSource>? AimsSources { get; set; }

    public ControlStrip? ControlStrip { get; set; }

    public Densitometer? Densitometer { get; set; }

    public ICollection<ReferenceStrip>? ReferenceStrips { get; set; }
}
