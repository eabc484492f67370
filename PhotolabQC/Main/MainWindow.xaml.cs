/*
 * The constructor does four things. It installs a handler that reports any unhandled dispatcher
 * exception and shuts the app down. It sets the display language from the current culture. It
 * creates a PhotoLabQc folder under common application data and records it as DataDirectory. It
 * binds MainViewData. On Loaded, startup runs in order: data file, registry, registration
 * (shutting down if that fails), site id, densitometer, lab equipment, an offer to set up labs,
 * then an update check. On closing it saves placement, the selected lab and densitometer port
 * settings, then closes registered windows and disposes the view data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PhotoLabQc.Labs;
using PhotoLabQc.ViewData;

namespace PhotoLabQc.Main;

/// <summary>
/// Plain string holder whose properties are init-only except Owner, which can be set after
/// construction.
/// </summary>
public class RegistryItems
{
    public string? version { get; init; }
    public string? lic { get; init; }
    public string? user { get; init; }
    public string? lab { get; init; }
    public string? processor { get; init; }
    public string? controlstrip { get; init; }
    public string? Owner { get; set; }
}
public partial class MainWindow : Window
{
    private readonly MainViewData _mainViewData;
    private readonly ILogger<MainWindow> _logger;
    private AppUpdater _appUpdater;

    public MainWindow(MainViewData mainViewData, ILogger<MainWindow> logger, AppUpdater appUpdater)
    {
        InitializeComponent();
        Application.Current.DispatcherUnhandledException +=
            CurrentOnDispatcherUnhandledException;
        // WPF bindings format with en-US by default; this makes them use the thread's current
        // culture.
        Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PhotoLabQc");
        // Stores the folder under the "DataDirectory" key of the app domain, where CheckData reads
        // it back.
        AppDomain.CurrentDomain.SetData("DataDirectory", path);
        // Does nothing if the folder already exists.
        Directory.CreateDirectory(path);
        _mainViewData = mainViewData;
        _mainViewData.CloseEvent += _mainViewData_CloseEvent;
        DataContext = _mainViewData;
        Title = _mainViewData.Title;
        _logger = logger;
        _appUpdater = appUpdater;
    }

    private void _mainViewData_CloseEvent(object sender, EventArgs e)
    {
        Close();
    }
    
    /// <summary>
    /// Static list shared across the app; closing the main window closes every still-loaded window
    /// in it.
    /// </summary>
    public static readonly List<Window> OpenWindowsList = new ();
    private const string DataFile = "QCData3.db";


    private void CurrentOnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show($"An unhandled error has occurred:{Environment.NewLine}{e.Exception.Message}{Environment.NewLine}{Environment.NewLine} This app will close", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
        // Marking it handled stops WPF from terminating the process itself, so the app exits via
        // Shutdown with code -1 after the message.
        e.Handled = true;
        Application.Current.Shutdown(-1);
    }

    private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        Cursor = Cursors.Wait;
        _logger.LogInformation("Datafile= " + Properties.Settings.Default.DataFile);
        // Loaded cannot await, so the async work runs here. Its exceptions are caught, logged and
        // shown inside InitializeWindowAsync.
        InitializeWindowAsync();
    }

    private async Task InitializeWindowAsync()
    {
        try
        {
            await _mainViewData.GetDataFile();
            await InitializeAsync();
        }
        catch (Exception exception)
        {
            _logger.LogCritical(exception, "Error during initialization");
            // On success the cursor is reset at the end of InitializeAsync instead.
            Cursor = Cursors.Arrow;
            MessageBox.Show($"An error occurred while starting:{Environment.NewLine}{exception.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        
    }

    private async Task InitializeAsync()
    {
        await _mainViewData.CheckRegistry();
        // A false result shuts down and returns, so none of the later steps run.
        if (!await _mainViewData.CheckRegistrationAsync())
        {
            Application.Current.Shutdown();
            return;
        }
        // Run after the registration check, which may set the user name these commands depend on.
        await _mainViewData.CheckSiteId(Properties.Settings.Default.SiteId, Properties.Settings.Default.UserName, Properties.Settings.Default.KeyCode);

        // The densitometer is started only when the setting is positive.
        if (Properties.Settings.Default.Densitometer > 0)
        {
            MainViewData.StartDens();
        }

        await _mainViewData.GetLabEquipmentAsync(Properties.Settings.Default.DataFile);
        // With no lab tabs loaded, the user is offered to create one now.
        if (!_mainViewData.LabDetailsTabs.Any())
        {
            _logger.LogInformation("No lab details found in: " + Properties.Settings.Default.DataFile);
            var res = MessageBox.Show("Select Lab Details on the menu now to setup your lab?", "Setup", MessageBoxButton.YesNo, MessageBoxImage.Information);
            if (res == MessageBoxResult.Yes)
            {
               await _mainViewData.GetNewLabDetail();
            }
        }

        if (Properties.Settings.Default.CheckForUpdates)
        {
            await _appUpdater.CheckUpdatesAsync(true);
        }
        Cursor = Cursors.Arrow;
        // Brings the window to the front after any startup message boxes.
        Activate();
    }

    /// <summary>
    /// Copies the master QCData3.db from the current directory into the data folder, but only when
    /// it is missing there. A copy failure is logged and shown rather than thrown. GetData returns
    /// the folder the constructor stored.
    /// </summary>
    private void CheckData()
    {
        string appDataPath = AppDomain.CurrentDomain.GetData("DataDirectory").ToString();
        
        string appDir = Path.Combine(Directory.GetCurrentDirectory(), DataFile);
        string toPath = Path.Combine(appDataPath, DataFile);
        if (File.Exists(toPath))
        {
            return;
        }
        _logger.LogInformation("Data file does not exist. Copying from master.");
        try
        {
            File.Copy(appDir, toPath);
        }
        catch (Exception e)
        {
            _logger.LogError( e ,"Error copying data file from master " + appDir + " to data folder: " + toPath);
            MessageBox.Show("Data file error: Could not copy data file to " + toPath, "Data Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void MainWindow_OnClosing(object sender, CancelEventArgs e)
    {
        SetPlacement();
        // The selected lab id is saved so it can be restored on next launch.
        if (_mainViewData.SelectedLabTab != null)
        {
            Guid ID  = _mainViewData.SelectedLabTab.LabId;
            Properties.Settings.Default.SelectedLabId = ID;
        }
        var dens = Densitometer.Densitometer.Instance;
        // Invoke runs on the densitometer's own dispatcher and blocks until it finishes, so Baud
        // and ComPort are read and the device closed before the Save below.
        dens?.Dispatcher.Invoke(() =>
        {
            Properties.Settings.Default.Baud = Densitometer.Densitometer.Instance.Baud;
            Properties.Settings.Default.ComPort = Densitometer.Densitometer.Instance.ComPort;
            Densitometer.Densitometer.Instance.Close();
        });
        Properties.Settings.Default.Save();
        foreach (Window window in OpenWindowsList)
        {
            // Null entries and windows already closed are skipped.
            if (window != null && window.IsLoaded)
            {
                window.Close();
            }
        }
        _mainViewData.CloseCharts();
        _mainViewData.Dispose();
    }
    
    /// <summary>
    /// Any failure is ignored so closing the window is never blocked.
    /// </summary>
    private void SetPlacement()
    {
        try
        {
            var placement = WindowPlacement.GetPlacement(this);
            Properties.Settings.Default.MainWindowPlacement = placement;
            Properties.Settings.Default.Save();
        }
        catch
        {
            // ignore
        }
    }
    
    /// <summary>
    /// Runs once the window handle exists but before the window is first shown, so the saved
    /// placement applies without a visible jump. An empty setting is skipped and errors are
    /// ignored.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        try
        {
            var placement = Properties.Settings.Default.MainWindowPlacement;
            if (!string.IsNullOrEmpty(placement))
            {
                WindowPlacement.SetPlacement(this, placement);
            }
        }
        catch (Exception)
        {
            // ignore
        }
    }
}
