using System.Diagnostics;
using DensitometerInput;
using PhotoLabQc.Densitometer;

namespace PhotolabQC.Tests;

/// <summary>
/// Readings over a real serial line from the densitometer stand-in in stubs/densitometer.
/// </summary>
public class DensitometerTests
{
    [Fact]
    public async Task ReadingsArriveOverTheSerialLineAndParseInOrder()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the build folder until it finds the solution file.
        while (!File.Exists(Path.Combine(root, "PhotolabQC.sln")))
            root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        using var device = Process.Start(new ProcessStartInfo("python3", [Path.Combine(root, "stubs", "densitometer", "densitometer.py"), "--pieces", "3", "--pause", "0.1"])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true
        })!;
        var port = await device.StandardOutput.ReadLineAsync();
        var dens = new DensInput();
        var pieces = new List<string>();
        dens.DataInReceived += (_, raw) => { lock (pieces) pieces.Add(raw); };

        // Opening a port that does not exist reports false instead of throwing.
        Assert.False(dens.OpenPort(port + "-missing", 9600));
        Assert.True(dens.OpenPort(port!, 9600));
        foreach (var line in new[] { "C1.69 M1.65 Y1.63", "c0.11", "R111 G222 B333" })
        {
            await device.StandardInput.WriteLineAsync(line);
            await device.StandardInput.FlushAsync();
            Assert.Equal("sent", await device.StandardOutput.ReadLineAsync());
        }
        // Gives the last pieces time to arrive before the port closes.
        await Task.Delay(500);
        Assert.True(dens.ClosePort());
        var received = pieces.ToList();
        // A line sent after ClosePort must raise nothing; the count check at the end depends on
        // this.
        await device.StandardInput.WriteLineAsync("C2.22");
        await device.StandardInput.FlushAsync();
        Assert.Equal("sent", await device.StandardOutput.ReadLineAsync());
        device.StandardInput.Close();

        // The text arrives as more than one piece with no empty ones, yet the pieces together
        // rebuild the three lines with CRLF endings.
        Assert.True(received.Count > 1);
        Assert.DoesNotContain("", received);
        Assert.Equal("C1.69 M1.65 Y1.63\r\nc0.11\r\nR111 G222 B333\r\n", string.Concat(received));
        var readings = received.SelectMany(DensParse.ParseDens).Select(p => (p.Header, p.Data)).ToList();
        Assert.Equal([("C", "1.69"), ("M", "1.65"), ("Y", "1.63"), ("c", "0.11"), ("R", "111"), ("G", "222"), ("B", "333")], readings);
        Assert.Equal(received.Count, pieces.Count);
    }
}
