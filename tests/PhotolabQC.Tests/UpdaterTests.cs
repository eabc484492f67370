using System.Diagnostics;

namespace PhotolabQC.Tests;

/// <summary>
/// The updater stand-in in stubs/updater, beside the program's assembly, as AppUpdater runs it.
/// </summary>
public class UpdaterTests
{
    [Fact]
    public void JustCheckFindsAnUpdateOnlyWhenTheLatestReleaseIsNewer()
    {
        var folder = Directory.CreateTempSubdirectory("updater").FullName;
        foreach (var file in Directory.GetFiles(Path.GetDirectoryName(QcApiServer.StubFile("updater", "photolabQCUpdater.dll"))!))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var program = typeof(PhotolabQC.Program).Assembly;
        File.Copy(program.Location, Path.Combine(folder, "PhotolabQC.dll"));
        var version = program.GetName().Version!;

        int JustCheck(Version latest)
        {
            File.WriteAllText(Path.Combine(folder, "latest-version.txt"), latest.ToString());
            using var updater = Process.Start("dotnet", [Path.Combine(folder, "photolabQCUpdater.dll"), "/justcheck"]);
            updater.WaitForExit();
            return updater.ExitCode;
        }

        Assert.Equal(0, JustCheck(new Version(version.Major, version.Minor + 1, 0, 0)));
        // 0xE0000011 (no update); a Linux exit code keeps its low byte.
        Assert.Equal(0x11, JustCheck(version) & 0xFF);
    }
}
