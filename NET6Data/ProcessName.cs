/*
 * Names a process, with an NPR value, and collects the dated Process records under it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class ProcessName
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public string? NPR { get; set; }

    public string? Name { get; set; }

    public ICollection<Process>? Processes { get; set; }
}
