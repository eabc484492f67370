/*
 * Plain carriers for aims as lists and queries use them. AimData and AimVariant tie an aim's text
 * to a control strip and an optional variant, and CodeVariant pairs a code with a variant id.
 * AimDetails adds the ids of the adjustment and reference sources behind an aim.
 */
namespace DataValues.Interfaces;

public class AimData
{
    public Guid Id { get; set; }
    public string? Aim { get; set; }
    public string? ControlStrip { get; set; }
    public Guid CsId { get; set; }
    public string? Variant { get; set; }
    public Guid? VariantId { get; set; }
}

public record AimItem(Guid Id, string? Aim, string? Type, string? Variant);

public record AimVariant(string? Aim, Guid ControlStripId, Guid? VariantId);

public record CodeVariant(string? Code, Guid? Variant);

public class AimDetails
{
    public Guid? AdjustmentId { get; set; }
    public string? NPR { get; set; }
    public string? Aim { get; set; }
    public string? Code { get; set; }
    public Guid ControlstripId { get; set; }
    public Guid? RefOffsetSourceID { get; set; }
    public Guid? RefStripSourceID { get; set; }
    public Guid? ControlStripVariantID { get; set; }
}
