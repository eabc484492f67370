/*
 * Records a densitometer's model and name, with the reference-strip sources that point at it.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class Densitometer
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public string? Model { get; set; }

    public string? Name { get; set; }

    public ICollection<RefStripsSource>? RefStripsSources { get; set; }
}
