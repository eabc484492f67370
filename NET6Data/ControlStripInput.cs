/*
 * Describes one input entry of a control strip step, with a display order and a step name. Its
 * channel values are strings, not decimals like the Aim columns.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ControlStripInput
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStrip")]
    public Guid ControlStripId { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }

    /// <summary>
    /// Sets the order for display, separate from Step.
    /// </summary>
    public short DisplayOrder { get; set; }
    public string? StepName { get; set; }
    public string? Density { get; set; }
    public string? Red { get; set; }
    public string? Green { get; set; }
    public string? Blue { get; set; }
    public string? Value { get; set; }

    public ControlStrip? ControlStrip { get; set; }
}
