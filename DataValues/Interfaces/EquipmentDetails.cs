namespace DataValues.Interfaces;

public class EquipmentDetails(Guid id, Guid controlstripId, Guid? aimId)
{
    public Guid Id { get; } = id;
    public Guid ControlstripId { get; } = controlstripId;
    public Guid? AimId { get; } = aimId;
    public string? Type { get; set; }
    public string? Name { get; set; }
    public string? LabName { get; set; }
    public string? Aim { get; set; }
    public string? ControlStripName { get; set; }
    public DateTime? LastDateTime { get; set; }
    public byte? Status { get; set; }
    public int Count { get; set; }
}

/// <summary>
/// The last result of an equipment: its count, date, status and aim.
/// </summary>
public class EqStatus
{
    public int count { get; init; }
    public DateTime? lastDate { get; init; }
    public byte? status { get; init; }
    public string aim { get; init; } = string.Empty;
}

/// <summary>
/// The action and control limits of one step; null where the strip sets none.
/// </summary>
public class LimitData(short step)
{
    public short Step { get; } = step;
    public double? UControl { get; set; }
    public double? UAction { get; set; }
    public double? LControl { get; set; }
    public double? LAction { get; set; }
}

/// <summary>
/// A result found for clean-up, with what identifies it to the user.
/// </summary>
public class OldData
{
    public Guid Id { get; set; }
    public string? LabName { get; set; }
    public DateTime DateTime { get; set; }
    public string? EquipmentName { get; set; }
    public string? Aim { get; set; }
}

/// <summary>
/// An aim that no equipment uses, found for clean-up.
/// </summary>
public class OldAimData
{
    public Guid Id { get; set; }
    public string? Aim { get; set; }
    public DateTime DateTime { get; set; }
}
