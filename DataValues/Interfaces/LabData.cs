/*
 * The stored fields of one lab; UcLabDetailViewData loads one by id and compares its form against
 * it to find unsaved edits.
 */
namespace DataValues.Interfaces;

public class LabData
{
    public Guid Id { get; set; }
    public string? Name { get; set; }
    public string? Address { get; set; }
    public string? Email { get; set; }
    public string? Contact { get; set; }
    public string? ContactNumber { get; set; }
    public Guid? LabGroupId { get; set; }
    public Guid? SiteId { get; set; }
    public string? SiteOwner { get; set; }
}
