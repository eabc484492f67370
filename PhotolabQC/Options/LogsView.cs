/*
 * Opens the newest file in the relative logs folder, either in Notepad or selected in an Explorer
 * window, and shows a warning box when no file exists. Both entry points call LastLogFile each
 * time, so a log created since the last call is found.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace PhotoLabQc.Options;

internal static class LogsView
{
    public static void ShowLog() => Notepad(LastLogFile());

    public static void ShowFolder() => Explorer(LastLogFile());

    private static void Notepad(string? file)
    {
        if (file is not null)
        {
            Process.Start("Notepad.exe", file);
        }
        else
        {
            MessageBox.Show("No log file found", "Logs", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static void Explorer(string? file)
    {
        if (File.Exists(file))
        {
            var app = "explorer.exe";
            // The /select switch makes Explorer open the containing folder with this file
            // highlighted, and the quotes keep paths with spaces whole.
            var args = "/select, \"" + file + "\"";
            Process.Start(app, args);
        }
        else
        {
            MessageBox.Show("No log file found", "Logs", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }

    private static string? LastLogFile()
    {
        var files = Directory.EnumerateFiles("logs");
        IList<FileInfo> fileInfos = new List<FileInfo>();
        foreach (var file in files)
        {
            FileInfo fileinfo = new(file);
            fileInfos.Add(fileinfo);
        }

        if (!fileInfos.Any())
        {
            return null;
        }

        // Newest by creation time, not write time; on a tie MaxBy keeps the first file enumerated.
        var lastFile = fileInfos.MaxBy(p => p.CreationTime);
        return lastFile?.FullName;
    }
}
