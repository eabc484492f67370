using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace PhotolabQC.Tests;

/// <summary>
/// Starts the QC server stand-in from stubs/QcApi on a free loopback port and points the code at
/// it through PHOTOLABQC_API_URL.
/// </summary>
public sealed class QcApiServer : IDisposable
{
    private readonly Process _process;

    public QcApiServer()
    {
        // Port 0 lets the system pick a free port, which is released again so the server can bind
        // to it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var dll = StubFile("QcApi", "QcApi.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [dll, "--urls", $"http://127.0.0.1:{port}"]) { RedirectStandardOutput = true })!;
        Environment.SetEnvironmentVariable("PHOTOLABQC_API_URL", $"http://127.0.0.1:{port}/QCApi/api/");
        using var client = new HttpClient();
        // Tries up to 100 times, 100 ms apart, which is about ten seconds in all.
        for (int i = 0; i < 100; i++)
        {
            try
            {
                // A refused connection faults the task, and .Result rethrows it as
                // AggregateException. An error status throws HttpRequestException instead, which
                // is not retried.
                client.GetAsync($"http://127.0.0.1:{port}/QCApi/api/controlstrips/GetControlStrips").Result.EnsureSuccessStatusCode();
                return;
            }
            catch (AggregateException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("The QC server stand-in did not start");
    }

    /// <summary>
    /// A file of a stand-in's build output in stubs/.
    /// </summary>
    internal static string StubFile(string stub, string file)
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "PhotolabQC.sln")))
            root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        // Takes the first match under bin, whatever build configuration produced it.
        return Directory.GetFiles(Path.Combine(root, "stubs", stub, "bin"), file, SearchOption.AllDirectories).First();
    }

    public void Dispose()
    {
        _process.Kill();
        _process.Dispose();
    }
}
