/*
 * Entity holding one named setting as a string pair, both nullable, under a GUID key.
 */
using System.ComponentModel.DataAnnotations.Schema;
namespace NET6Data;

public class Setting
{
    [Column(TypeName = "UNIQUEIDENTIFIER")] 
    public Guid Id { get; set; }

    // ReSharper disable once InconsistentNaming
    public string? Setting1 { get; set; }

    public string? Value { get; set; }
}
