/*
 * Holds one lab's contact, registration and license fields and several status bytes, belonging to
 * a site and optionally a lab group, and owning its equipment.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

public class LabDetail
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// Required key that the attribute binds to the SiteDetail navigation, so every lab row must
    /// point at a site.
    /// </summary>
    [ForeignKey(nameof(SiteDetail))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid SiteDetailId { get; set; }

    public DateTime DateTime { get; set; }

    public string? LabId { get; set; }

    public string? LabName { get; set; }

    public string? LabAddress { get; set; }

    public string? Phone { get; set; }

    public string? ContactName { get; set; }

    public string? Email { get; set; }

    public string? Fax { get; set; }

    public DateTime? DateSent { get; set; }

    public string? regCode { get; set; }

    public string? regSender { get; set; }

    public DateTime? expiryDate { get; set; }

    public short? licenseType { get; set; }

    public byte? GetAllData { get; set; }

    public byte? AgentId { get; set; }

    public byte? Response { get; set; }

    /// <summary>
    /// Nullable, so a lab need not belong to any group.
    /// </summary>
    [ForeignKey(nameof(LabGroup))]
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid? LabGroupId { get; set; }

    public ICollection<Equipment>? Equipments { get; set; }

    public LabGroup? LabGroup { get; set; }

    public SiteDetail? SiteDetail { get; set; }
}
