/*
 * Runs a dialog's view model for backing up and restoring the application's database file and for
 * opening a data-cleanup window. The backup and restore commands pick a path with a file dialog,
 * snapshot every application setting into a string dictionary and hand both to a DataBackup copy
 * on a worker task. Copy progress events feed the Progress and ProgressString bindings. The close
 * command waits for a running copy before it raises CloseEvent. CloseEvent carries a flag telling
 * the owner whether data may have changed.
 */
using System.ComponentModel;
using System.Configuration;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NET6Data;
using PhotoLabQc.CleanData;
using PhotoLabQc.Properties;
using Clipboard = System.Windows.Clipboard;

namespace PhotoLabQc.Main;

public class BackupRestoreViewData : ObservableObject
{
    private DateTime _selectedDateTime = DateTime.Now.AddMonths(-6);
    private bool _canClose = true;
    private bool _progressVisible;
    private BackupProgress _progress = new BackupProgress();
    private ILogger<BackupRestoreViewData> _logger;
    private bool _updateRequired;
    /// <summary>
    /// Non-null only while CopyData runs, so OnClose uses it to detect a copy in progress.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    public BackupRestoreViewData(ILogger<BackupRestoreViewData> logger)
    {

        _logger = logger;
        // Backup and restore share one command; the command parameter string ("backup" or
        // "restore") selects the branch in OnBackup.
        BackupCommand = new AsyncRelayCommand<object>(OnBackup, CanBackup);
        CloseCommand = new AsyncRelayCommand(OnClose, CanClose);
        FindOldDataCommand = new RelayCommand(OnCleanData, CanFindData);

    }

    public event Action<bool> CloseEvent;

    public IRelayCommand<object> BackupCommand { get; set; }

    public IRelayCommand CloseCommand { get; set; }

    private bool CanClose()
    {
        return _canClose;
    }

    /// <summary>
    /// If a copy is running, closing is disabled and the method polls every 500 ms until IsBusy
    /// clears. It does this whether or not the user agreed to cancel, so answering No simply waits
    /// for the copy to finish.
    /// </summary>
    private async Task OnClose()
    {
        if (_cancellationTokenSource != null)
        {
            if (MessageBox.Show("A copy process is in progress. Cancel this?", "Cancel",
                    MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                await _cancellationTokenSource.CancelAsync();
            _canClose = false;
            CloseCommand.NotifyCanExecuteChanged();
            while (IsBusy) await Task.Delay(500);
        }

        // The owner learns whether a restore was attempted or the cleanup window was opened, even
        // when the restore itself failed.
        OnCloseEvent(_updateRequired);
    }


    private bool _isBusy = false;

    private bool CanBackup(object arg)
    {
        return !IsBusy;
    }

    private bool IsBusy
    {
        get => _isBusy;
        // The setter notifies only on a real change, which re-evaluates CanBackup and greys out
        // backup and restore while a copy runs.
        set
        {
            if (_isBusy == value) return;
            _isBusy = value;
            BackupCommand.NotifyCanExecuteChanged();
        }
    }

    private async Task OnBackup(object obj)
    {

        // Any parameter that is not a string, or not one of the two known commands, does nothing.
        if (obj is not string command) return;

        if (command == "backup")
        {
            var folder = GetFolder("Specify folder where data will be backed up");
            // A cancelled folder dialog returns null, which ends the backup here.
            if (string.IsNullOrWhiteSpace(folder)) return;
            var destination = Path.Combine(folder, $"{DateTime.Now:yyMMddhhmmss}.db");
            if (File.Exists(destination))
                if (MessageBox.Show("Overwrite " + destination, "Overwrite",
                        MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                    return;

            IsBusy = true;
            var dict = GetSettingsDict();
            var source = Settings.Default.DataFile;
            var success = false;
            try
            {
                success = await CopyData(source, destination, dict, true);
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Backup failed for destination: {Destination}", destination);
                MessageBox.Show("Backup failed", "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            // The last-backup values are written to Settings only on success and then persisted
            // with Save. LastBackupFile now being set is what lets CanFindData enable the cleanup
            // command.
            if (success)
            {
                _logger.LogInformation("Backup succeeded: {Destination}", destination);
                MessageBox.Show("Backup suceeded", "Backup", MessageBoxButton.OK, MessageBoxImage.Information);
                LastBackupDate = DateTime.Now;
                LastBackupFile = destination;
                FindOldDataCommand.NotifyCanExecuteChanged();
                Settings.Default.Save();
            }
            else
            {
                _logger.LogError("Backup failed for destination: {Destination}", destination);
                MessageBox.Show("Backup failed", "Backup", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsBusy = false;
        }
        else if (command == "restore")
        {

            var source = GetFile();
            if (string.IsNullOrWhiteSpace(source)) return;

            // This is set before the copy starts, so CloseEvent reports true even if the restore
            // fails.
            _updateRequired = true;

            IsBusy = true;
            var dict = GetSettingsDict();
            var destination = Settings.Default.DataFile;
            var success = false;
            try
            {
                success = await CopyData(source, destination, dict, false);
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Restore failed for source: {Source}", source);
            }

            if (success)
            {
                _logger.LogInformation("Restore succeeded: {Source}", source);
                MessageBox.Show("Restore suceeded", "Restore", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                _logger.LogError("Restore failed for source: {Source}", source);
                MessageBox.Show("Restore failed", "Restore", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            IsBusy = false;
        }
    }

    /// <summary>
    /// Maps each settings property name to its value's ToString(). Null values become an empty
    /// string, so the dictionary never holds nulls.
    /// </summary>
    private Dictionary<string, string> GetSettingsDict()
    {
        var dict = new Dictionary<string, string>();
        foreach (SettingsProperty prop in Settings.Default.Properties)
        {

            if (Settings.Default[prop.Name] == null)
                dict.Add(prop.Name, string.Empty);
            else
                dict.Add(prop.Name, Settings.Default[prop.Name].ToString());
        }

        return dict;
    }

    /// <summary>
    /// Backup runs with preCopy true, which first checks that a database exists in the data
    /// directory. Restore skips that check. Either way, the state set up here is torn down in the
    /// finally block.
    /// </summary>
    private async Task<bool> CopyData(string source, string destination, Dictionary<string, string> settings, bool preCopy)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        try
        {
            return await Task.Run(async () =>
            {
                if (preCopy)
                {

                    var message = GetDataFile();
                    // Thrown inside the task, so the awaiting caller sees it; both branches catch it
                    // and report failure.
                    if (message != null) throw new Exception(message ?? "");
                }

                // The progress handler is attached only for the duration of BackUp, so a later
                // copy object does not share subscriptions with this one.
                using var copy = new DataBackup(source, destination);
                {
                    copy.progress += Backup_progress;
                    ProgressVisible = true;
                    var ok = await copy.BackUp(settings, _cancellationTokenSource.Token);
                    ProgressVisible = false;
                    copy.progress -= Backup_progress;
                    // Clearing here marks the copy as finished for OnClose; on an exception the
                    // finally below does it.
                    _cancellationTokenSource = null;
                    return ok;
                }
            }, _cancellationTokenSource.Token);
        }
        finally
        {
            ProgressVisible = false;
            _cancellationTokenSource = null;
        }
    }

    /// <summary>
    /// Returns an error message, or null when the data directory is known and holds at least one of
    /// the two database file names. A message returned here is turned into an exception by
    /// CopyData.
    /// </summary>
    private static string? GetDataFile()
    {
        var dataDir = AppDomain.CurrentDomain.GetData("DataDirectory")?.ToString();
        if (dataDir == null) return "Could not get data directory";
        var empty = Path.Combine(dataDir, "QCData3empty.db");
        var data = Path.Combine(dataDir, "QCData3.db");
        if (!File.Exists(empty) && !File.Exists(data)) return "Database not found";

        return null;
    }

    private static string CopySourceDb(string sourceDb)
    {
        var path = Path.Combine(Path.GetTempPath(), "QCData3.db");
        File.Copy(sourceDb, path, true);
        var fi = new FileInfo(path);
        fi.Attributes = FileAttributes.Temporary;
        return path;
    }

    public bool ProgressVisible
    {
        get => _progressVisible;
        set => SetProperty(ref _progressVisible, value);
    }

    private void Backup_progress(object sender, BackupProgress progress)
    {
        Progress = progress;
    }

    /// <summary>
    /// The reference check skips identical instances before SetProperty. A successful change also
    /// raises ProgressString, because that property is computed and has no change notification of
    /// its own.
    /// </summary>
    public BackupProgress Progress
    {
        get => _progress;
        private set
        {
            if (value == _progress) return;
            if (SetProperty(ref _progress, value))
                OnPropertyChanged(nameof(ProgressString));
        }
    }

    /// <summary>
    /// For a progress value of 40 and a message "Copying", this yields "40% Copying". A null
    /// Progress yields an empty string.
    /// </summary>
    public string ProgressString => Progress != null ? $"{Progress.progress}% {Progress.message}" : string.Empty;

    /// <summary>
    /// Returns null when the dialog is not confirmed with OK. Callers treat that as a cancel.
    /// </summary>
    private string GetFolder(string description)
    {
        var dlg = new System.Windows.Forms.FolderBrowserDialog();
        dlg.Description = description;
        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            return dlg.SelectedPath;
        return null;
    }

    /// <summary>
    /// The default filter limits the picker to .db files. The method returns null unless the dialog
    /// result is true.
    /// </summary>
    private string GetFile(string filter = "*.db|*.db")
    {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.Filter = filter;
        bool? result = dlg.ShowDialog();
        if (result == true)
            return dlg.FileName;
        return null;
    }

    /// <summary>
    /// The setter changes Settings only in memory; persisting is left to the Settings.Default.Save
    /// call in OnBackup.
    /// </summary>
    public string LastBackupFile
    {
        get => Settings.Default.LastBackupFile;
        private set
        {
            Settings.Default.LastBackupFile = value;
            OnPropertyChanged(nameof(LastBackupFile));
        }
    }

    public DateTime? LastBackupDate
    {
        // A stored DateTime.MinValue means no backup has been recorded, so the date is shown as
        // null. A failure while reading the setting is logged and also reported as null.
        get
        {
            DateTime? dt;
            try
            {
                dt = Settings.Default.LastBackup == DateTime.MinValue
                    ? null
                    : Settings.Default.LastBackup;
            }
            catch (Exception err)
            {
                _logger.LogError(err, "Error retrieving last backup date");
                dt = null;
            }

            return dt;
        }

        // Assigning null leaves the stored date unchanged but still raises the change
        // notification.
        set
        {
            if (value.HasValue)
                Settings.Default.LastBackup = value.Value;
            OnPropertyChanged(nameof(LastBackupDate));
        }
    }

    public IRelayCommand FindOldDataCommand { get; set; }

    /// <summary>
    /// The cleanup command needs a recorded backup file, and it stays unavailable while the cleanup
    /// window is open.
    /// </summary>
    private bool CanFindData()
    {
        if (string.IsNullOrEmpty(LastBackupFile)) return false;
        return !FindingData;
    }

    /// <summary>
    /// ShowDialog is modal, so FindingData stays true for exactly as long as the window is open.
    /// The close flag is raised afterwards because the cleanup window may have changed data.
    /// </summary>
    private void OnCleanData()
    {
        FindingData = true;
        var win = new CleanDataWindow();
        win.ShowDialog();
        _updateRequired = true;
        FindingData = false;
    }

    private bool FindingData { get; set; }


    protected virtual void OnCloseEvent(bool obj)
    {
        CloseEvent?.Invoke(obj);
    }
}
