namespace PhotoLabQc.Equipment;

/// <summary>
/// The equipment types by name, each with its NPR process letter, as EquipmentTypeConverter maps
/// them.
/// </summary>
public static class ProcessType
{
    public static Dictionary<string, string> EquipmentTypes { get; } = new()
    {
        { "Paper Processor", "P" },
        { "Film Processor", "N" },
        { "Black & White Paper Processor", "W" },
        { "Black & White Film Processor", "V" },
        { "Printer", "I" },
        { "Reversal", "R" },
    };
}
