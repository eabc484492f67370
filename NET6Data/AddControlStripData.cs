namespace NET6Data;

/// <summary>
/// Fills a data file that has no control strips with the control-strip definitions shipped in
/// UpdateCs.sql, the same script a new data file gets.
/// </summary>
public class AddControlStripData
{
    public async Task<bool> AddControlStripsAsync(string dataFile)
    {
        using var dataBackup = new DataBackup(dataFile);
        return await dataBackup.NewFile();
    }
}
