/*
 * Hosts the backup-and-restore window, taking its view data from the shared service container and
 * closing when that view data raises its close event.
 */
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.Main;

/// <summary>
/// Interaction logic for BackupRestore.xaml
/// </summary>
public partial class BackupRestore
{
    private BackupRestoreViewData backupRestoreViewData;

    public BackupRestore()
    {
        InitializeComponent();
        backupRestoreViewData = CommonValues.ServiceHelper.Services.GetRequiredService<BackupRestoreViewData>();
        DataContext = backupRestoreViewData;
        backupRestoreViewData.CloseEvent += BackupRestoreViewData_CloseEvent;
    }

    /// <summary>
    /// Holds the flag passed with the close event, for callers to read after the window has closed.
    /// </summary>
    public bool ReloadDataRequired { get; private set; }

    private void BackupRestoreViewData_CloseEvent(bool obj)
    {
        ReloadDataRequired = obj;
        Close();
    }
}
