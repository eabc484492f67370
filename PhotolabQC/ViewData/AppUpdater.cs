/*
 * Drives an external updater executable kept in the application folder. It runs it once with
 * /justcheck to learn whether an update exists, then with /checknow to apply one. An exit code of
 * 0 means an update is available. The value -1 is produced internally when the updater cannot be
 * found or run. In silent mode updates go ahead without asking and most messages are suppressed.
 * Interactive mode asks first and shuts the application down after the updater exits.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using Microsoft.Extensions.Logging;

namespace PhotoLabQc.ViewData;

public class AppUpdater
{
    /// <summary>
    /// Resolved against the application base directory in CallUpdater.
    /// </summary>
    private const string updateExe = "photolabQCUpdater.exe";
    private ILogger _logger;

    public AppUpdater(ILogger<AppUpdater> logger)
    {
        _logger = logger;
    }

    public async Task CheckUpdatesAsync(bool silent)
    {
        try
        {
            var result = await CallUpdater("/justcheck", silent);

            // -1 comes from CallUpdater when the executable is missing, fails to start or returns
            // no process.
            if (result == -1)
            {
                _logger.LogError("Cannot check for updates");

                if (silent) return;

                MessageBox.Show("Cannot check for updates", "Update", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only exit code 0 counts as "update available".
            if (ConvertReturn(result))
            {
                if (silent)
                {
                    _logger.LogInformation("Update available, checking now...");
                    // Silent is passed through, so launch failures are only logged, and the
                    // application keeps running afterwards.
                    await CallUpdater("/checknow", silent);
                    return;
                }

                if (MessageBox.Show("There is a PhotoLabQc update available. Update now?", "Update",
                        MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.Yes) ==
                    MessageBoxResult.Yes)
                {
                    _logger.LogInformation("User chose to update now.");
                    // Uses the default silent=false, so launch errors are shown. Shutdown follows
                    // once the updater exits, whatever its exit code.
                    await CallUpdater("/checknow");
                    Application.Current.Shutdown();
                }

                return;
            }

            // Any other exit code, apart from -1, ends here and is treated as already up to date.
            if (silent) return;

            MessageBox.Show("You have the latest version", "Update", MessageBoxButton.OK, MessageBoxImage.Information);
        }
        catch (Exception v)
        {
            _logger.LogError(v, "Error while updating");
            // Shown even in silent mode, since this catch does not check the flag.
            MessageBox.Show("Error while updating", "Update error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static bool ConvertReturn(int result)
    {
        // The cast to uint lets hexadecimal codes above int.MaxValue be compared. For example, an
        // int exit code of -536870895 matches 0xE0000011. All codes except 0 give false.
        switch ((uint)result)
        {
            case 0:
                return true;
            case 0xE0000011:
                return false;
            case 0xE0000019:
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Runs on a pool thread because WaitForExit blocks until the updater finishes. When silent,
    /// its failures are only logged.
    /// </summary>
    private Task<int> CallUpdater(string arguments, bool silent = false)
    {
        return Task.Run(() =>
        {
            var applicationFolder = AppDomain.CurrentDomain.BaseDirectory;
            var destPath = Path.Combine(applicationFolder, updateExe);

            if (!File.Exists(destPath))
            {
                _logger.LogError($"{destPath} does not exist");
                if (!silent) MessageBox.Show($"{destPath} does not exist", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return -1;
            }

            try
            {
                _logger.LogInformation($"Starting updater with arguments: {arguments}");

                // Changes the working directory for the whole process, which affects relative
                // paths elsewhere in the application.
                Directory.SetCurrentDirectory(applicationFolder);
                // Process.Start can return null. That case falls through to the unknown-error path
                // below and returns -1.
                using var process = Process.Start(new ProcessStartInfo(destPath, arguments));

                if (process != null)
                {
                    // Blocks this pool thread, not the UI thread, until the updater exits.
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception v)
            {
                _logger.LogError(v, $"Error while calling {destPath}");
                if (!silent) MessageBox.Show($"{v} error", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

                return -1;
            }

            _logger.LogError($"{destPath} unknown error");
            if (!silent) MessageBox.Show($"{destPath} unknown error", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);

            return -1;
        });
    }
}
