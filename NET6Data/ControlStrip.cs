using System.ComponentModel.DataAnnotations.Schema;

namespace NET6Data;

/// <summary>
/// This is the root entity. Every other strip table links here through a ControlStripId.
/// </summary>
public class ControlStrip
{
    [Column(TypeName = "UNIQUEIDENTIFIER")]
    public Guid Id { get; set; }

    /// <summary>
    /// Index is not the key; Id is. The seeded strips use 32 and 4.
    /// </summary>
    public int Index { get; set; }
    // Manufacturer from ControlStrip section of .cfg file. Probably "Fuji" or "Kodak" or "Gretag Graphics"
    public string? Manufacturer { get; set; }
    // Neutral "R" or Pastel "P"
    public string? NPR { get; set; }
    // Name of the product from ControlStrip section of .cfg file.
    public string? Name { get; set; }

    /// <summary>
    /// This has no default, and null! only silences the compiler. Callers must set it, as the seed
    /// does with string.Empty.
    /// </summary>
    public string Description { get; set; } = null!;
    public byte Reference { get; set; }
    public byte Aim { get; set; }
    public byte? ReversOffsets { get; set; }
    public byte? Hidden { get; set; }
    public string? Instructions { get; set; }

    // 'p' for paper
    public string? Category { get; set; }

    public ICollection<AdjustmentSource>? AdjustmentSources { get; set; }
    public ICollection<AimsSource>? AimsSources { get; set; }
    public ICollection<ControlStripInput>? ControlStripInputs { get; set; }
    public ICollection<ControlStripLimit>? ControlStripLimits { get; set; }
    public ICollection<ControlStripResult>? ControlStripResults { get; set; }
    public ICollection<ControlStripStep>? ControlStripSteps { get; set; }
    public ICollection<ControlStripVariant>? ControlStripVariants { get; set; }
    public ICollection<Equipment>? Equipments { get; set; }
    public ICollection<RefOffsetsSource>? RefOffsetsSources { get; set; }
    public ICollection<RefStripsSource>? RefStripsSources { get; set; }
}
