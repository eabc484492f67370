/*
 * Site entity with a name, key and timestamp, linked to aims sources and lab details; nullable
 * reference checks are off here.
 */
#nullable disable
using System.ComponentModel.DataAnnotations.Schema;
namespace NET6Data;

public class SiteDetail
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    public DateTime DateTime { get; set; }

    public string Name { get; set; }

    public string Key { get; set; }

    public ICollection<AimsSource> AimsSources { get; set; }

    public ICollection<LabDetail> LabDetails { get; set; }

}
