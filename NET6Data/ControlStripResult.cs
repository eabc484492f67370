/*
 * Describes one result entry of a control strip, labelled by Parameter and Step, with a display
 * order and a text value for each channel.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ControlStripResult
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    [ForeignKey("ControlStrip")]
    public Guid ControlStripId { get; set; }

    public string? Parameter { get; set; }

    [Column(TypeName = "SMALLINT")]
    public short Step { get; set; }
    public short DisplayOrder { get; set; }
    public string? Density { get; set; }
    public string? Red { get; set; }
    public string? Green { get; set; }
    public string? Blue { get; set; }
    /// <summary>
    /// Every value column here is a string, so any numeric use needs parsing first.
    /// </summary>
    public string? Value { get; set; }

    public ControlStrip? ControlStrip { get; set; }
}
