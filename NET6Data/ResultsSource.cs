/*
 * Entity for one results source, tied by required GUID foreign keys to an equipment item and an
 * aims source, and parent to its calculations and results.
 */
#pragma warning disable CA1707 // Identifiers should not contain underscores
using System.ComponentModel.DataAnnotations.Schema;
namespace NET6Data;

public class ResultsSource
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    [ForeignKey(nameof(Equipment))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid EquipmentId { get; set; }

    [ForeignKey(nameof(AimsSource))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid AimsSourceId { get; set; }

    public DateTime DateTime { get; set; }

    public string? Comment { get; set; }

    /// <summary>
    /// Status, Score, the two dates, Hidden and Diagnostic are all nullable, so a row can exist
    /// before any of them is filled.
    /// </summary>
    public byte? Status { get; set; }

    public int? Score { get; set; }

    public DateTime? DateEntered { get; set; }

    public DateTime? DateSent { get; set; }

    public byte? Hidden { get; set; }

    public string? Diagnostic { get; set; }

    public AimsSource? AimsSource { get; set; }

    public Equipment? Equipment { get; set; }

    public ICollection<Calculation>? Calculations { get; set; }
    public ICollection<Result>? Results { get; set; }
}
