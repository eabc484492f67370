/*
 * Groups labs under a name with copy and blind-copy email addresses; each lab references its group
 * optionally.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class LabGroup
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? EmailCC { get; set; }

    public string? EmailBCC { get; set; }

    public ICollection<LabDetail>? LabDetails { get; set; }
}
