using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

//Internal class to record summary information of the TCT file and the control and control strips that make
//up the file.
public class ControlStripStep
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// This has no ForeignKey attribute; the link to ControlStrip is found by naming convention.
    /// </summary>
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ControlStripId { get; set; }

    public string? StepName { get; set; }
    public short ProcessStep { get; set; }
    public string? ProcessName { get; set; }
    public string? NPR { get; set; }

    public ControlStrip? ControlStrip { get; set; }
}
