/*
 * Represents one piece of equipment in a lab, with its name, model and process, tied to its lab
 * detail, a control strip and optionally an aims source, and owning result sources.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class Equipment
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [ForeignKey(nameof(LabDetail))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid LabDetailId { get; set; }

    public string? Name { get; set; }

    public string? Model { get; set; }

    public string? Process { get; set; }

    public string? NPR { get; set; }

    /// <summary>
    /// Nullable, so equipment may exist without an aims source, while the lab and strip keys stay
    /// required.
    /// </summary>
    [ForeignKey(nameof(AimsSource))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid? AimsSourceId { get; set; }

    [ForeignKey(nameof(ControlStrip))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ControlStripId { get; set; }

    public AimsSource? AimsSource { get; set; }

    public ControlStrip? ControlStrip { get; set; }

    public LabDetail? LabDetail { get; set; }

    public ICollection<ResultsSource>? ResultsSources { get; set; }
}
