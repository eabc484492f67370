/*
 * Ties a set of Aim rows to one required control strip and, optionally, to a site, a strip
 * variant, a reference strips source, a reference offsets source and an adjustment source. Each
 * optional link is a nullable Guid, so a null leaves that relation unset. Equipment and
 * ResultsSource rows hang off it through the last two collections.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class AimsSource
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("SiteDetail")]
    public Guid? SiteDetailId { get; set; }

    /// <summary>
    /// This is the only link declared non-nullable here, so every aims source must belong to a
    /// control strip.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStrip")]
    public Guid ControlStripId { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStripVariant")]
    public Guid? ControlStripVariantId { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("RefStripsSource")]
    public Guid? RefStripsSourceId { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("RefOffsetsSource")]
    public Guid? RefOffsetsSourceId { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("AdjustmentSource")]
    public Guid? AdjustmentSourceId { get; set; }

    public DateTime DateTime { get; set; }

    /// <summary>
    /// A text column, separate from the Aim rows reached through Aims.
    /// </summary>
    [Column(TypeName = "NVARCHAR")]
    public string? Aim { get; set; }

    [Column(TypeName = "NVARCHAR")]
    public string? Code { get; set; }

    public DateTime? ExpiryDate { get; set; }

    [Column(TypeName = "NVARCHAR")]
    public string? Comment { get; set; }

    public DateTime? DateSent { get; set; }

    public AdjustmentSource? AdjustmentSource { get; set; }
    public RefOffsetsSource? RefOffsetsSource { get; set; }
    public RefStripsSource? RefStripsSource { get; set; }
    public ControlStripVariant? ControlStripVariant { get; set; }
    public ControlStrip? ControlStrip { get; set; }
    public SiteDetail? SiteDetail { get; set; }
    public ICollection<Aim>? Aims { get; set; }
    public ICollection<Equipment>? Equipments { get; set; }
    public ICollection<ResultsSource>? ResultsSources { get; set; }
}
