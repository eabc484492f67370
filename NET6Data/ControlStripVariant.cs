/*
 * Describes one variant of a control strip, owned by its strip through ControlStripId, with index,
 * name and sort order, and linking to aims and reference-offset sources.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ControlStripVariant
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// The attribute binds this required key to the ControlStrip navigation below.
    /// </summary>
    [ForeignKey(nameof(ControlStrip))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ControlStripId { get; set; }

    public int Index { get; set; }

    public string? Name { get; set; }

    public int Sort { get; set; }

    public ICollection<AimsSource>? AimsSources { get; set; }

    public ControlStrip? ControlStrip { get; set; }

    public ICollection<RefOffsetsSource>? RefOffsetsSources { get; set; }
}
