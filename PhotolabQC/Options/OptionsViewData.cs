/*
 * View model for the Options window. It reads and writes Settings.Default and exposes commands to
 * back up and restore data through IData, pick the data file, open logs, open the control strip
 * editor and run the updater. DataFile, AutoCheckUpdates and the backup details are saved at once,
 * while UseDensitometer, Baud and ComPort only change in-memory settings until the window's Close
 * button calls Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Interfaces;
using DensitometerInput;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using PhotoLabQc.ControlStrips;
using PhotoLabQc.Properties;
using PhotoLabQc.Registration;
using PhotoLabQc.ViewData;

namespace PhotoLabQc.Options;

public class OptionsViewData : ObservableObject
{
    private ILogger _logger;
    private IData _data;
    private readonly AppUpdater _appUpdater;
    private readonly RegistryData _registryData;
    /// <summary>
    /// True while the control strip dialog is open; it is read and written only through CSView.
    /// </summary>
    private bool _csView;
    private bool _useDensitometer;

    public ICommand BackupCommand { get; set; }
    public ICommand RestoreCommand { get; set; }
    public ICommand DataFileCommand { get; set; }
    public ICommand ViewLogsCommand { get; set; }
    public ICommand ControlstripCommand { get; set; }
    public ICommand UpdateCommand { get; set; }


    public OptionsViewData(ILogger<OptionsViewData> logger, IData data, AppUpdater appUpdater, RegistryData registryData)
    {
        // The setting is stored as a short where 1 means on, so any other value reads as off.
        UseDensitometer = Settings.Default.Densitometer == 1;
        DataFile = Settings.Default.DataFile;
        BackupCommand = new RelayCommand(OnBackup, CanBackup);
        RestoreCommand = new RelayCommand(OnRestore, CanRestore);
        _data = data;
        _appUpdater = appUpdater;
        _registryData = registryData;
        DataFileCommand = new RelayCommand(OnDataFile, CanDataFile);
        ControlstripCommand = new RelayCommand(OnControlStrip, CanControlStrip);
        // The generic form lets the XAML command parameter choose between the log file and the log
        // folder.
        ViewLogsCommand = new RelayCommand<object>(OnViewLogs, CanViewLogs);
        // The update check is awaited without blocking the UI thread, and the command is enabled
        // only when CanUpdateApp finds the updater executable.
        UpdateCommand = new AsyncRelayCommand(OnUpdateAsync, CanUpdate);
        _logger = logger;
    }

    private bool CanViewLogs(object? obj) => true;

    /// <summary>
    /// A parameter equal to "log" opens the newest log file, and any other value, null included,
    /// selects that file in Explorer. Exceptions, such as one from a missing logs folder, are
    /// logged and shown rather than escaping the command.
    /// </summary>
    private void OnViewLogs(object? obj)
    {
        if (obj as string == "log")
        {
            try
            {
                LogsView.ShowLog();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occurred while trying to show log file");
                MessageBox.Show("An error occurred while trying to show the log file.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        else
        {
            try
            {
                LogsView.ShowFolder();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occurred while trying to show log folder");
                MessageBox.Show("An error occurred while trying to show the log folder.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private bool CanControlStrip() => !CSView;

    /// <summary>
    /// Setting this also makes WPF requery CanControlStrip, so the button greys out while the
    /// dialog is open. The cast requires ControlstripCommand to stay a RelayCommand.
    /// </summary>
    private bool CSView
    {
        get => _csView;
        set
        {
            _csView = value;
            ((RelayCommand)ControlstripCommand).NotifyCanExecuteChanged();
        }
    }

    private void OnControlStrip()
    {
        CSView = true;
        var dataManage = new DataManage();
        // ShowDialog blocks until the editor closes, so CSView is reset only afterwards and a
        // second editor cannot be opened meanwhile.
        dataManage.ShowDialog();
        CSView = false;
    }

    private bool CanDataFile() => true;

    private void OnDataFile()
    {
        OpenFileDialog dlg = new()
        {
            Filter = "*.db|*.db",
            Title = "Locate data file"
        };
        bool? res = dlg.ShowDialog();
        if (res ?? false)
        {
            Settings.Default.DataFile = dlg.FileName;
            try
            {
                Settings.Default.Save();
                // The visible DataFile changes only after Save succeeds, although the in-memory
                // setting was already changed above.
                DataFile = dlg.FileName;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error saving data file location");
                MessageBox.Show("There was an error encountered", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private bool CanBackup() => true;

    private void OnBackup()
    {
        var backDefaultFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        // The yyMddHHmm format gives the month one digit from January to September, so names are 9
        // or 10 digits long. A second backup in the same minute reuses the same path.
        var backDefaultName = DateTime.Now.ToString("yyMddHHmm");
        var backFile = Path.Combine(backDefaultFolder, backDefaultName + ".QCdb");
        bool? res = _data.CopyBackup(backFile);
        // A null result ends the command with no message and no settings change.
        if (res is null)
        {
            return;
        }

        if (res.Value)
        {
            _logger.LogInformation("Backup copied to {file}", backFile);
            MessageBox.Show("Backup copied to " + backFile, "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
            Settings.Default.LastBackup = DateTime.Now;
            Settings.Default.LastBackupFile = backFile;
            Settings.Default.Save();
            // LastBackup has no backing field and is built from Settings, so the binding must be
            // told to read it again.
            OnPropertyChanged(nameof(LastBackup));
        }
        else
        {
            _logger.LogError("Backup FAILED to {file}", backFile);
            MessageBox.Show("Backup FAILED to " + backFile, "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private bool CanRestore() => true;

    private void OnRestore()
    {
        OpenFileDialog dlg = new()
        {
            Filter = "*.QCdb|*.QCdb",
            FileName = Settings.Default.LastBackupFile,
            Title = "Select backup to restore"
        };
        bool? res = dlg.ShowDialog();
        if (res ?? false)
        {
            // Only success or failure is reported, and nothing here reloads data after a restore.
            bool result = _data.RestoreBackup(dlg.FileName);
            if (result)
            {
                MessageBox.Show("Restore successful. Please restart the application.",
                    "Restore", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Restore failed.",
                    "Restore", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }

    private string _dataFile = string.Empty;

    public string DataFile
    {
        get => _dataFile;
        private set
        {
            if (value == _dataFile)
            {
                return;
            }

            _dataFile = value;
            OnPropertyChanged(nameof(DataFile));
        }
    }

    public string LastBackup
    {
        get
        {
            // An empty or whitespace path means no backup has been recorded yet. Otherwise the
            // path and the time are shown on two lines, with a trailing space after the time.
            if (string.IsNullOrWhiteSpace(Settings.Default.LastBackupFile))
            {
                return "No Backup";
            }

            return $"{Settings.Default.LastBackupFile}{Environment.NewLine}on {Settings.Default.LastBackup} ";
        }
    }

    public bool UseDensitometer
    {
        get => _useDensitometer;
        set
        {
            if (value == _useDensitometer)
            {
                return;
            }

            // The value is not saved here; the Options window's Close button persists it.
            Settings.Default.Densitometer = value ? (short)1 : (short)0;

            _useDensitometer = value;
            OnPropertyChanged(nameof(UseDensitometer));
        }
    }

    public string AppVersion
    {
        get
        {
            try
            {
                // Any failure reading the registry, or a null version, shows as an empty string
                // rather than an error.
                var ri = _registryData.GetRegItems();
                return ri.version ?? string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }

    public bool AutoCheckUpdates
    {
        get => Settings.Default.CheckForUpdates;
        set
        {
            if (value == Settings.Default.CheckForUpdates)
            {
                return;
            }

            Settings.Default.CheckForUpdates = value;
            // Unlike Baud and ComPort, this setting is saved as soon as it changes.
            Settings.Default.Save();
            OnPropertyChanged(nameof(AutoCheckUpdates));
        }
    }

    /// <summary>
    /// A new list is built on every read, and its values are strings to match the string Baud
    /// setting.
    /// </summary>
    public List<string> Bauds => new() { "9600", "4800", "2400", "1200", "600", "300" };

    public string Baud
    {
        get => Settings.Default.Baud;
        set
        {
            if (value == Settings.Default.Baud)
            {
                return;
            }

            // The value stays in memory only until the Options window's Close button saves it.
            Settings.Default.Baud = value;
#pragma warning disable MVVMTK0034
            OnPropertyChanged(nameof(Baud));
#pragma warning restore MVVMTK0034
        }
    }

    /// <summary>
    /// The ports are queried again from DensInput each time the binding reads this, so ports
    /// attached later appear on the next read.
    /// </summary>
    public IList<string> ComPorts => DensInput.GetPorts();

    public string ComPort
    {
        get => Settings.Default.ComPort;
        set
        {
            if (value == Settings.Default.ComPort)
            {
                return;
            }

            // Passed to the running densitometer first, so its setter sees the change and the new
            // port applies without a restart.
            Densitometer.Densitometer.Instance.ComPort = value;
            Settings.Default.ComPort = value;
#pragma warning disable MVVMTK0034
            OnPropertyChanged(nameof(ComPort));
#pragma warning restore MVVMTK0034
        }
    }

    private async Task OnUpdateAsync()
    {
        await _appUpdater.CheckUpdatesAsync(false);
    }

    private bool? _canUpdate;

    public bool CanUpdateApp
    {
        get
        {
            if (_canUpdate is not null)
            {
                return _canUpdate.Value;
            }

            // The updater is looked for in the current working directory, which may differ from
            // the executable's folder. The answer is cached for the life of this view model, so an
            // updater added later is not seen until a new instance is created.
            var updater = Path.Combine(Directory.GetCurrentDirectory(), "photolabQCUpdater.exe");
            if (File.Exists(updater))
            {
                _canUpdate = true;
            }
            else
            {
                _canUpdate = false;
            }

            return _canUpdate.Value;
        }
    }

    private bool CanUpdate() => CanUpdateApp;
}
