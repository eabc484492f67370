/*
 * Records a dated, coded source of reference offsets for a control strip, optionally narrowed to
 * one variant, owning its offset steps and the aims sources using it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class RefOffsetsSource
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [ForeignKey(nameof(ControlStrip))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ControlStripId { get; set; }

    /// <summary>
    /// Nullable, so a source may omit the variant while the strip stays required.
    /// </summary>
    [ForeignKey(nameof(ControlStripVariant))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid? ControlStripVariantId { get; set; }

    public DateTime DateTime { get; set; }

    public string? Code { get; set; }

    public ICollection<AimsSource>? AimsSources { get; set; }

    public ControlStrip? ControlStrip { get; set; }

    public ControlStripVariant? ControlStripVariant { get; set; }

    public ICollection<ReferenceOffset>? ReferenceOffsets { get; set; }
}
