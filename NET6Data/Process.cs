/*
 * Records a dated description under a process name, linked through ProcessNameId, which pairs with
 * its navigation by name alone.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class Process
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid ProcessNameId { get; set; }

    public DateTime DateTime { get; set; }

    public string? Description { get; set; }

    public ProcessName? ProcessName { get; set; }
}
