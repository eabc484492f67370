namespace NET6Data;

/// <summary>
/// The current data file, which every data context opens.
/// </summary>
public static class DataManager
{
    public static string DataFile { get; set; } = string.Empty;
}
