using Microsoft.Extensions.Logging.Abstractions;
using NET6Data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PhotolabQC.Tests;

/// <summary>
/// A new data file in a temp folder, set up by the program's own SetupDbData.
/// </summary>
public static class TempData
{
    public static readonly Guid Paper = Guid.Parse("0713a641-606a-4109-be49-bb1a9c4b88c1");
    public static readonly Guid Reversal = Guid.Parse("04f5e479-062a-4e72-93de-d4cbb2ec5355");

    public static string NewFile() => Path.Combine(Directory.CreateTempSubdirectory("qc").FullName, "QCData3.db");

    public static async Task<Data> NewDataAsync()
    {
        var data = new Data(NullLogger<Data>.Instance);
        Assert.Equal(0, await data.SetupDbData(NewFile()));
        return data;
    }
}
