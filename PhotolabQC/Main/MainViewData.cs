/*
 * Acts as the view model for the main window. It exposes commands for files, labs, equipment,
 * aims, options, registration and sending data, and keeps an observable list of lab tabs, each
 * holding equipment tiles. Startup methods such as CheckRegistry, CheckRegistrationAsync,
 * GetDataFile and GetLabEquipmentAsync read and write Settings.Default, call the data layer
 * through IData and rebuild the tabs. Buttons on equipment tiles route through
 * EquipmentActionCommand to chart, aim or input windows. When those windows report they are
 * finished, the tile's status is reloaded. Settings.Default and the static DataManager.DataFile
 * path act as shared state, and the two paths are kept in step.
 */
using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues;
using DataValues.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using NET6Data;
using PhotoLabQc.Aims;
using PhotoLabQc.Chart;
using PhotoLabQc.ChartHelper;
using PhotoLabQc.Densitometer;
using PhotoLabQc.Equipment;
using PhotoLabQc.Input;
using PhotoLabQc.Labs;
using PhotoLabQc.Options;
using PhotoLabQc.Properties;
using PhotoLabQc.Registration;
using PhotoLabQc.SendData;
using PhotoLabQc.ViewData;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using UserVerify;

namespace PhotoLabQc.Main
{
    /// <summary>
    /// Represents the view model for the main application.
    /// </summary>
    public class MainViewData : ObservableObject, IDisposable
    {
        /// <summary>
        /// The single input window currently in use, if any. OnEquipmentAction reuses it while it
        /// is loaded, and _input_InputFinishedAsync sets it back to null when a close action ends
        /// it.
        /// </summary>
        private Input.Input? _input;
        /// <summary>
        /// Public and required so an object initializer can set it when the parameterless
        /// constructor is used; the full constructor assigns it and logs through it at once.
        /// </summary>
        public required ILogger<MainViewData> _logger;
        public required PhotoLabQc.Options.OptionsViewData _optionsViewData;
        /// <summary>
        /// Data layer used for every lab, equipment, site, status and database setup call in this
        /// class.
        /// </summary>
        private IData _data;
        private RegistrationUser _registrationUser;
        private RegistryData _registryData;
        /// <summary>
        /// Default file name used by GetDataFile when the stored data path is blank, points to no
        /// file or has another extension; its .db extension is the one the stored path is compared
        /// against.
        /// </summary>
        private const string Datafile = "QCData3.db";
        /// <summary>
        /// Backing field for SelectedLabTab, changed only through SetProperty so bindings are told
        /// of each change.
        /// </summary>
        private UCLabEquipmentTab? _selectedLabTab;
        private static RegistryItems? _regItems;
        /// <summary>
        /// Raised by CloseCommand; closing the window is left to whoever subscribes.
        /// </summary>
        public event EventHandler? CloseEvent;

        #region Commands

        /// <summary>
        /// Takes a lab Guid; each lab tab gets this command as its EquipmentCommand, so the tab
        /// opens the equipment editor for its own lab.
        /// </summary>
        public required IRelayCommand<object> EquipmentMenuCommand { get; init; }
        /// <summary>
        /// Takes a KeyValuePair of tile and action text ("Chart", "Aim" or "Input"); every
        /// equipment tile gets it as ButtonCommand.
        /// </summary>
        public required IRelayCommand<object> EquipmentActionCommand { get; init; }
        public required IRelayCommand<object> OptionsCommand { get; init; }
        /// <summary>
        /// Takes "new", "open" or "backup" as text and is enabled only once a non-empty SiteId is
        /// stored.
        /// </summary>
        public required IRelayCommand<object> OpenFileCommand { get; init; }
        public required IRelayCommand RegistrationCommand { get; init; }
        public required IRelayCommand<object> AimsCommand { get; init; }
        /// <summary>
        /// Takes a lab Guid to edit that lab; any other parameter opens the dialog for a new lab.
        /// </summary>
        public required IRelayCommand<object> LabDetailsCommand { get; init; }
        public required IRelayCommand SendDataCommand { get; init; }
        public required IRelayCommand CloseCommand { get; init; }

        #endregion

        /// <summary>
        /// Initializes a new, empty instance of the <see cref="MainViewData"/> class.
        /// </summary>
        public MainViewData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewData"/> class.
        /// </summary>
        public MainViewData(ILogger<MainViewData> logger, PhotoLabQc.Options.OptionsViewData optionsViewData, IData data
            , RegistrationUser registrationUser, RegistryData registryData)
        {
            // Handlers that await dialogs or data calls are wrapped in AsyncRelayCommand, while
            // the purely synchronous ones use RelayCommand.
            LabDetailsCommand = new AsyncRelayCommand<object>(OnLabDetails);
            EquipmentActionCommand = new AsyncRelayCommand<object>(OnEquipmentAction, CanEquipmentAction);

            EquipmentMenuCommand = new AsyncRelayCommand<object>(OnEquipmentMenu);
            OpenFileCommand = new AsyncRelayCommand<object>(OnOpenFile, CanOpenFile);
            AimsCommand = new RelayCommand<object>(OnAims, CanAims);
            OptionsCommand = new RelayCommand<object>(OnOptions, CanOptions);
            // CanRegistration always returns true, so registration is always available.
            RegistrationCommand = new AsyncRelayCommand(OnRegistration, CanRegistration);

            SendDataCommand = new RelayCommand(OnSendData, CanSendData);
            CloseCommand = new RelayCommand(OnClose);

            this._logger = logger;
            this._logger.LogInformation("MainViewData created");
            this._optionsViewData = optionsViewData;
            this._data = data;
            this._registrationUser = registrationUser;
            this._registryData = registryData;
        }

        public string Title => "PhotoLabQC";

        private void OnClose()
        {
            // With no subscriber the null-conditional call does nothing, so the command has no
            // effect.
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// Enabled only when UserName is not blank and ExpiryDate falls on the same date as
        /// DateTime.MaxValue; any earlier expiry, such as one a year ahead, disables sending.
        /// </summary>
        private bool CanSendData()
        {
            if (String.IsNullOrWhiteSpace(Settings.Default.UserName))
            {
                return false;
            }
            if (Settings.Default.ExpiryDate.Date < DateTime.MaxValue.Date)
            {
                return false;
            }

            return true;
        }
        private void OnSendData()
        {
            // The PostData dialog is modal and nothing in this class is refreshed after it closes.
            PostData postData = new();
            postData.ShowDialog();

        }
        /// <summary>
        /// A Densitometer setting of 0 or less returns at once; otherwise settings are saved and
        /// the shared densitometer window is hidden.
        /// </summary>
        public static void StartDens()
        {
            if (Settings.Default.Densitometer <= 0) return;
            Settings.Default.Save();
            Densitometer?.Hide();
        }
        private bool CanRegistration()
        {
            return true;
        }
        private async Task OnRegistration()
        {
            // The result is nullable because the registration dialog can close without an answer.
            bool? registrationSuccess = RegistrationUser.ShowRegistration();

            // Update only if the result is not null and true.
            if (registrationSuccess is not true)
            {
                // Both false and null take this path: labs are reset to 0, the tabs are emptied
                // and the whole application shuts down.
                MessageBox.Show("This app is not registered", "Registration", MessageBoxButton.OK, MessageBoxImage.Information);

                Settings.Default.Labs = 0;
                LabDetailsTabs.Clear();
                Application.Current.Shutdown();
                return;
            }

            // An empty property name tells bindings that every property changed, so settings-based
            // values such as IsPro are read again after registration.
            OnPropertyChanged(string.Empty);
            AimsCommand.NotifyCanExecuteChanged();
            LabDetailsCommand.NotifyCanExecuteChanged();
            // Tabs are rebuilt from the stored data file, since registration can change the Labs
            // setting that limits how many labs are loaded.
            await GetLabEquipmentAsync(Settings.Default.DataFile);
        }

        /// <summary>
        /// One tab per lab, bound by the main window; GetLabEquipmentAsync rebuilds the list and
        /// AddLabEquipmentAsync can add one tab.
        /// </summary>
        public ObservableCollection<UCLabEquipmentTab> LabDetailsTabs { get; init; } = [];

        /// <summary>
        /// Open chart windows keyed by equipment id, so a later request for the same equipment
        /// reuses the window; Chart_InputFinishedAsync removes the entry when the chart finishes.
        /// </summary>
        private readonly Dictionary<Guid, Chart.Chart> Charts = [];

        /// <summary>
        /// True only when more than one lab is allowed: Labs = 1 gives false, Labs = 3 gives true.
        /// Each new Chart receives this value.
        /// </summary>
        public bool IsPro
        {
            get
            {
                if (Settings.Default.Labs > 1)
                {

                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Options stay disabled until a non-blank UserName is stored, which CheckRegistry writes
        /// from the registry.
        /// </summary>
        private bool CanOptions(object? arg)
        {
            if (String.IsNullOrWhiteSpace(Settings.Default.UserName))
            {
                return false;
            }
            return true;
        }
        private void OnOptions(object? obj)
        {
            // The Options window is resolved from a new DI scope, and the scope is disposed once
            // the modal dialog returns.
            using var scope = ServiceHelper.Services.CreateScope();
            var options = scope.ServiceProvider.GetRequiredService<Options.Options>();
            options.ShowDialog();
        }
        /// <summary>
        /// Aims need a stored user name, the same rule as CanOptions.
        /// </summary>
        private bool CanAims(object? arg)
        {
            if (String.IsNullOrWhiteSpace(Settings.Default.UserName))
            {
                return false;
            }
            return true;
        }

        // Densitometer will be null if the densitometer is selected to be "none"
        public static Densitometer.Densitometer? Densitometer
        {
            get
            {
                // A positive setting gives the shared densitometer instance; 0 or less gives null,
                // so callers use null-conditional calls.
                return Settings.Default.Densitometer > 0 ? PhotoLabQc.Densitometer.Densitometer.Instance : null;
            }
        }
        private void OnAims(object? obj)
        {
            // "newaim" and "editaim" open a non-modal AimSelect tracked in
            // MainWindow.OpenWindowsList and differ only in the third constructor flag; "offset"
            // opens AimOffsets modally; any other value does nothing.
            if (obj as string == "newaim")
            {
                AimSelect aimSelect = new(Densitometer, true, true);
                aimSelect.Show();
                MainWindow.OpenWindowsList.Add(aimSelect);
            }
            else if (obj as string == "editaim")
            {
                AimSelect aimSelect = new(Densitometer, true, false);
                aimSelect.Show();
                MainWindow.OpenWindowsList.Add(aimSelect);
            }
            else if (obj as string == "offset")
            {
                AimOffsets aimOffset = new();
                aimOffset.ShowDialog();

            }
        }
        private bool CanOpenFile(object? arg)
        {
            // Creating, opening and backing up files all need a site id; CheckSiteId refreshes
            // this command after it may set one.
            return Settings.Default.SiteId != Guid.Empty;
        }



        /// <summary>
        /// Reads the static path DataManager uses; every change to it in this class is followed by
        /// OnPropertyChanged(nameof(DataFile)) so the view shows the active file.
        /// </summary>
        public string DataFile => NET6Data.DataManager.DataFile;


        public async Task GetDataFile()
        {
            if (String.IsNullOrWhiteSpace(Settings.Default.DataFile) || !File.Exists(Settings.Default.DataFile))
            {
                // The AppDomain must have "DataDirectory" set before this runs, because the
                // null-forgiving ToString call throws when GetData returns null.
                string root = AppDomain.CurrentDomain.GetData("DataDirectory")!.ToString()!;
                Settings.Default.DataFile = System.IO.Path.Combine(root, Datafile);
                Settings.Default.Save();
            }
            // The extension check is case-insensitive, so "QC.DB" is kept and "QC.sqlite" is
            // replaced by the default file in the data directory.
            if (!string.Equals(Path.GetExtension(Settings.Default.DataFile), Path.GetExtension(Datafile), StringComparison.OrdinalIgnoreCase))
            {
                string root = AppDomain.CurrentDomain.GetData("DataDirectory")!.ToString()!;
                Settings.Default.DataFile = System.IO.Path.Combine(root, Datafile);
                Settings.Default.Save();

            }
            // The existence check runs after SetupDbData, so only a file that is still absent once
            // setup has run is reported as critical.
            await CheckFirstData(Settings.Default.DataFile);

            if (!File.Exists(Settings.Default.DataFile))
            {
                _logger.LogCritical("Data file {DataFile} does not exist", Settings.Default.DataFile);
                MessageBox.Show("Data file " + Settings.Default.DataFile + " does not exist", "Data Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            OnPropertyChanged(nameof(DataFile));
        }
        /// <summary>
        /// Handles the setup result: -1 is shown to the user as an error, 0 means control strips
        /// were added and is only logged, and any other value is ignored.
        /// </summary>
        private async Task CheckFirstData(string dataFile)
        {
            int value = await _data.SetupDbData(dataFile);
            switch (value)
            {
                case -1:
                    _logger.LogError("Error occurred while setting control strips");
                    MessageBox.Show("Error occurred while setting control strips", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    break;
                case 0:
                    _logger.LogInformation("No control strips found. Added data");
                    break;
            }
        }
        public async Task<Guid?> CheckSiteId(Guid siteId, String userName, String key)
        {
            // A null id leaves SiteId unchanged. The command states are still refreshed and the
            // null is returned to the caller.
            Guid? id = await _data.AddOrUpdateSiteDetailAsync(siteId, userName, key);
            if (id != null && Settings.Default.SiteId != id.Value) Settings.Default.SiteId = id.Value;
            // These commands are enabled from UserName and SiteId, which are only now set.
            OpenFileCommand.NotifyCanExecuteChanged();
            OptionsCommand.NotifyCanExecuteChanged();
            AimsCommand.NotifyCanExecuteChanged();
            SendDataCommand.NotifyCanExecuteChanged();

            return id;
        }
        private async Task<Guid?> GetSiteIdFromLabs()
        {
            // The assumption is made that the greatest number of siteIDs associated w/a single lab will have the correct siteID
            var labs = await _data.GetLabsAsync(200);
            // Passes 200 where other calls pass the Labs setting. Worked example: 5 labs on site A
            // and 2 on site B give A, and no labs give null. On a tie the group GroupBy met first
            // wins, because OrderByDescending is stable.
            if (labs.Count == 0) return null;
            var count = labs.GroupBy(p => p.SiteId).ToList();
            if (count.Count == 1) return count.First().Key;
            return count.OrderByDescending(p => p.Count()).FirstOrDefault()?.Key;
        }

        private async Task OnOpenFile(object? obj)
        {
            // The parameter is cast straight to string, so it must be null or text.
            if (obj == null) return;
            string button = (string)obj;

            if (button == "new")
            {
                FileDialog fd = new SaveFileDialog();
                fd.Filter = "*.db|*.db";
                if (fd.ShowDialog() == true)
                {
                    // DataBackup.NewFile creates the chosen file, and the user is asked to switch
                    // to it only when that succeeds.
                    var dataStore = new DataBackup(fd.FileName);
                    if (!await dataStore.NewFile())
                    {
                        MessageBox.Show("Unable to add a new file", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        if (MessageBox.Show($"Set {fd.FileName} as the data file?", "Data file", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes)
                        {
                            // Once we are using the new file, make sure the site details point to the correct siteID - if nothing is in the table - add the Setting
                            DataManager.DataFile = fd.FileName;
                            // Hack to ensure that the new file has labs properly
                            if (!await _data.AddUpdateSiteDetails(Settings.Default.SiteId, Settings.Default.KeyCode, Settings.Default.UserName))
                            {

                                // The old path from Settings is put back into DataManager, so the
                                // app keeps its previous file and Settings.Default.DataFile is
                                // left unchanged.
                                MessageBox.Show("Unable to update site id", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                                DataManager.DataFile = Settings.Default.DataFile;
                                return;
                            }
                            // Settings are updated only after the site details were written, and
                            // then the tabs are rebuilt from the new file.
                            Settings.Default.DataFile = DataManager.DataFile;
                            await GetLabEquipmentAsync(Settings.Default.DataFile);
                            OnPropertyChanged(nameof(DataFile));
                        }
                    }
                }

            }
            else if (button == "open")
            {
                OpenFileDialog fd = new();
                fd.Filter = "*.db|*.db";
                if (fd.ShowDialog() == true)
                {
                    // Both stored paths are switched before any data call, so the site id lookup,
                    // CheckSiteId and the tab rebuild all run after the change. A null lookup
                    // keeps the current SiteId.
                    DataManager.DataFile = fd.FileName;
                    Settings.Default.DataFile = DataManager.DataFile;
                    Guid? siteId = await GetSiteIdFromLabs();
                    if (siteId is not null) Settings.Default.SiteId = (Guid)siteId;
                    await CheckSiteId(Settings.Default.SiteId, Settings.Default.UserName, Settings.Default.KeyCode);

                    await GetLabEquipmentAsync(Settings.Default.DataFile);
                    OnPropertyChanged(nameof(DataFile));
                }
            }
            else if (button == "backup")
            {
                // Backup refuses when the current data file is missing. After the dialog closes,
                // tabs are rebuilt only when BackupRestore reports ReloadDataRequired.
                if (!File.Exists(Settings.Default.DataFile))
                {
                    MessageBox.Show($"File does not exist: {Settings.Default.DataFile}", "Invalid file", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var backupRestore = new BackupRestore();
                backupRestore.ShowDialog();
                if (backupRestore.ReloadDataRequired)
                {
                    await GetLabEquipmentAsync(Settings.Default.DataFile);
                }

            }
        }
        private async Task OnEquipmentMenu(object? obj)
        {
            // The parameter must be a boxed lab Guid, because unboxing any other type throws.
            if (obj == null) return;
            Guid labId = (Guid)obj;


            new Equipment.Equipment(labId).ShowDialog();

            // After the modal editor closes, AddLabEquipmentAsync rebuilds that lab's tiles and
            // adds a tab if none exists for it.
            await AddLabEquipmentAsync(labId);
        }

        private bool CanEquipmentAction(object? arg)
        {
            return true;
        }

        public void CloseCharts()
        {

            // A ToList copy is looped over because Chart_InputFinishedAsync removes entries from
            // Charts, and a direct enumeration would fail if the dictionary changed during the
            // loop.
            foreach (var chart in Charts.ToList())
            {
                chart.Value.Close();
            }
        }

        private async Task OpenChart(Guid equipmentId, string labName)
        {
            // An open chart for the equipment reloads its data with GetDataAsync(true) and is
            // brought forward instead of opening a second window.
            if (Charts.ContainsKey(equipmentId))
            {
                await Charts[equipmentId].GetDataAsync(true);
                Charts[equipmentId].Activate();
                return;
            }

            var chart = new Chart.Chart(equipmentId, labName, IsPro);
            try
            {
                // The chart is kept only when LoadData returns true. A false result or an
                // exception drops it before any handler is attached or any entry is added to
                // Charts.
                if (!await chart.LoadData()) return;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while loading chart data.");
                MessageBox.Show("Error occurred while loading chart data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Handlers are attached before Show so save and finish events reach this class;
            // Chart_InputFinishedAsync detaches both.
            chart.SaveChartImage += Chart_SaveChartImage;
            chart.InputFinished += Chart_InputFinished;

            Charts.Add(equipmentId, chart);
            chart.Show();

        }


        private async Task OnEquipmentAction(object? obj)
        {
            if (obj == null) return;

            // The parameter must be a KeyValuePair<UCEquipmentDetails, string>, and its text
            // selects the action.
            KeyValuePair<UCEquipmentDetails, string> parameter = (KeyValuePair<UCEquipmentDetails, string>)obj;
            UCEquipmentDetails equipmentTile = parameter.Key;

            EquipmentDetails? equipmentDetails = null;
            try
            {
                equipmentDetails = await _data.GetEquipmentDetailsAsync(equipmentTile.EquipmentId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while getting equipment details");
            }
            // A lookup that throws or returns null stops every action, with the same message in
            // both cases.
            if (equipmentDetails is null)
            {
                MessageBox.Show("There was an error encountered while getting equipment details");
                return;
            }
            switch (parameter.Value)
            {
                case "Chart":

                    // A null status means the equipment has no results, so no chart is opened.
                    if (await _data.GetStatusAsync(equipmentTile.EquipmentId) is null)
                    {
                        MessageBox.Show("No results to view.", "Invalid", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    await OpenChart(equipmentTile.EquipmentId, equipmentDetails.LabName);
                    break;
                case "Aim":
                    AimSelect aimSelect;
                    // AimSelect is built one of three ways: with an existing aim, with only a
                    // non-empty control strip id, or from the equipment id alone. After the modal
                    // dialog the tile's aim and status are reloaded.
                    if (equipmentDetails.AimId != null)
                    {
                        aimSelect = new(Densitometer, equipmentDetails.ControlstripId, equipmentDetails.AimId, equipmentDetails.Id);
                    }
                    else
                    {
                        if (equipmentDetails.ControlstripId != Guid.Empty)
                        {
                            aimSelect = new(Densitometer, equipmentDetails.ControlstripId, null, equipmentDetails.Id);
                        }
                        else
                        {
                            aimSelect = new(Densitometer, equipmentDetails.Id);
                        }
                    }
                    aimSelect.ShowDialog();
                    await UpdateEquipmentAsync(equipmentTile);
                    break;
                case "Input":
                    // Input needs an aim, and the densitometer window is shown first when one is
                    // configured.
                    if (equipmentDetails.AimId is null)
                    {
                        MessageBox.Show("No Aim set. Setup an aim first", "Invalid", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }
                    if (Settings.Default.Densitometer > 0)
                    {
                        Densitometer?.Show();
                    }
                    // Only one input window exists at a time; a still-loaded one is brought
                    // forward and the newly chosen equipment is not switched to.
                    if (_input != null && _input.IsLoaded)
                    {
                        _input.Activate();
                        return;
                    }
                    // The new window takes its lab name from the selected tab rather than from the
                    // equipment details, so nothing opens without a selected tab.
                    if (SelectedLabTab == null) return;
                    _input = new Input.Input(equipmentDetails, Densitometer, Settings.Default.ShowChart, SelectedLabTab.LabName);
                    _input.InputFinished += _input_InputFinished;
                    _input.Show();
                    break;
            }
        }

        private void Chart_InputFinished(object? sender, CloseEventArgs action)
        {
            // The event signature returns void, so the async work is started and its Task is not
            // awaited.
            Chart_InputFinishedAsync(sender, action);
        }

        /// <summary>
        /// Detaches both handlers, stores the chart's ChartCount in settings and reloads the tile.
        /// It then removes the chart from Charts, so the next request for that equipment creates a
        /// new window; a failed reload is logged and the removal still happens.
        /// </summary>
        private async Task Chart_InputFinishedAsync(object? sender, CloseEventArgs action)
        {
            Chart.Chart chart = (Chart.Chart)sender!;
            chart.InputFinished -= Chart_InputFinished;
            chart.SaveChartImage -= Chart_SaveChartImage;

            Settings.Default.ChartCount = chart.ChartCount;
            try
            {
                await UpdateEquipmentAsync(action.EquipmentId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while updating equipment async");
            }
            Charts.Remove(action.EquipmentId);
        }

        private void _input_InputFinished(object? sender, CloseEventArgs action)
        {
            // Starts the async handling without awaiting it, as with the chart handler.
            _input_InputFinishedAsync(action);
        }

        private async Task _input_InputFinishedAsync(CloseEventArgs action)
        {
            // CloseAction.Next keeps the handler attached and the window open; any other action
            // detaches the handler, and every action first reloads the equipment's tile.
            if (action.closeAction != CloseAction.Next && _input != null)
            {
                _input.InputFinished -= _input_InputFinished;
            }
            await UpdateEquipmentAsync(action.EquipmentId);

            if (_input != null)
            {
                // The window's ShowChart choice is copied back to settings, so the next input
                // window starts with it.
                Settings.Default.ShowChart = _input.ShowChart;
                if (action.closeAction == CloseAction.Chart)
                {
                    // Chart opens the chart for the same equipment and lab, then closes the input
                    // window like Close does. Close and Exit both close the window and clear
                    // _input, while any other action leaves the window and _input as they are.
                    await OpenChart(action.EquipmentId, action.LabName);
                }
                if (action.closeAction != CloseAction.Next)
                {
                    if (action.closeAction is CloseAction.Close or CloseAction.Chart)
                    {
                        _input.Close();
                        _input = null;
                    }
                    else if (action.closeAction == CloseAction.Exit)
                    {
                        _input.Close();
                        _input = null;
                    }
                }
            }
        }

        private void Chart_SaveChartImage(object sender, SaveImageEventArgs saveImageEventArgs)
        {
            // Starts the async save without awaiting it, because the event signature returns void.
            Chart_SaveChartImageAsync(sender, saveImageEventArgs);
        }

        private async Task Chart_SaveChartImageAsync(object sender, SaveImageEventArgs saveImageEventArgs)
        {
            Chart.Chart chart = (Chart.Chart)sender;
            // Unhooked and hooked again, so the chart keeps exactly one subscription for its later saves.
            chart.SaveChartImage -= Chart_SaveChartImage;
            chart.SaveChartImage += Chart_SaveChartImage;

            // The lab used for the email comes from SelectedLabTab, not from the chart, so nothing
            // is saved without a selected tab.
            if (SelectedLabTab is null)
            {
                return;
            }

            // An existing file needs confirmation through SaveChartSelect; a cancelled dialog
            // (null) and a No (false) both stop the save.
            if (File.Exists(saveImageEventArgs.FileName))
            {
                SaveChartSelect saveChartSelect = new(saveImageEventArgs.FileName);
                bool? selection = saveChartSelect.ShowDialog();
                if (selection is null)
                {
                    return;
                }

                if (!(bool)selection)
                {
                    return;
                }
            }
            Guid labId = SelectedLabTab.LabId;
            LabData? lab = await _data.GetLabAsync(labId);
            if (lab is null)
            {
                MessageBox.Show("Invalid lab", "Invalid", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The lab's email and name come from the data layer. A true result from SaveEmail
            // reports both the chart name and the file path; false, or a null FileName, shows "Not
            // saved".
            if (saveImageEventArgs.FileName != null && ChartDataHelper.SaveEmail(saveImageEventArgs.FileName, saveImageEventArgs.ChartFileName, lab.Email,
                saveImageEventArgs.subject, lab.Name, saveImageEventArgs.labFileName, saveImageEventArgs.comment, saveImageEventArgs.csname, saveImageEventArgs.equipment, saveImageEventArgs.lastDate))
            {
                MessageBox.Show($"Chart saved:{Environment.NewLine} {saveImageEventArgs.ChartFileName}{Environment.NewLine} {saveImageEventArgs.FileName}", "Chart save", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Not saved", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public async Task<bool> GetLabEquipmentAsync(string dataFile)
        {
            // Clears the tabs, raises a Labs setting of 0 to 1 so at least one lab is requested,
            // and points DataManager at the given file before querying it.
            LabDetailsTabs.Clear();
            if (Settings.Default.Labs == 0)
            {
                Settings.Default.Labs = 1;
            }
            DataManager.DataFile = dataFile;

            IList<LabData> labs;
            try
            {
                labs = await _data.GetLabsAsync(Settings.Default.Labs);
                _logger.LogInformation($"Retrieved labs: {labs.Count}");
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Error occurred while fetching lab data.");
                MessageBox.Show("Error: Could not get labs:", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                // False is returned only when the lab query throws; every other path returns true.
                return false;
            }
            List<UCLabEquipmentTab> remove = [];
            foreach (UCLabEquipmentTab ucLabEquipmentTab in LabDetailsTabs)
            {
                if (!labs.Any(p => p.Id == ucLabEquipmentTab.LabId))
                {
                    remove.Add(ucLabEquipmentTab);
                }
            }
            foreach (var item in remove)
            {
                LabDetailsTabs.Remove(item);
            }

            foreach (LabData labData in labs)
            {
                // Each lab becomes a tab with a fresh tile list built from its equipment.
                UCLabEquipmentTab lab = await GetLabEquipmentAsync(labData.Id, labData.Name);
                LabDetailsTabs.Add(lab);
            }
            // The stored SelectedLabId is restored when that lab is still present; otherwise the
            // first tab is selected, or null when there are no labs.
            Guid labId = Settings.Default.SelectedLabId;

            var thisTab = LabDetailsTabs.FirstOrDefault(p => p.LabId == labId);
            if (thisTab != null)
            {
                SelectedLabTab = thisTab;
            }
            else
            {
                SelectedLabTab = LabDetailsTabs.FirstOrDefault();
            }

            if (SelectedLabTab is null)
            {
                return true;
            }
            Guid newLabId = SelectedLabTab.LabId;
            if (SelectedLabTab.EquipmentDetails.Any())
            {
                return true;
            }

            // When the selected lab has no equipment, the user may open the equipment editor for
            // it, which then rebuilds that lab's tiles.
            if (MessageBox.Show("No equipment setup. Do you want to add equipment now?", "Equipment", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                await OnEquipmentMenu(newLabId);
            }
            return true;
        }

        private async Task AddLabEquipmentAsync(Guid labDataId)
        {
            // A null lab name means the lab is unknown, and nothing changes.
            var labName = await _data.GetLabNameAsync(labDataId);
            if (labName is null) return;

            IList<EquipmentDetails> eqDetails = await _data.EquipmentListAsync(labDataId);
            // SingleOrDefault throws if two tabs share this lab id, so tabs must stay unique per
            // lab.
            UCLabEquipmentTab? lab = LabDetailsTabs.SingleOrDefault(p => p.LabId == labDataId);
            if (lab is null)
            {
                lab = new UCLabEquipmentTab(labName)
                {
                    LabId = labDataId,
                    LabName = labName,
                    EquipmentCommand = EquipmentMenuCommand,
                    LabDetailsCommand = LabDetailsCommand
                };
                lab.DataContext = lab;
                LabDetailsTabs.Add(lab);
            }

            // The tile list is replaced rather than cleared. The FirstOrDefault check skips an
            // equipment id that appears twice in the data, so each id gets only one tile.
            lab.EquipmentDetails = [];
            foreach (var equipment in eqDetails)
            {
                UCEquipmentDetails? equip = lab.EquipmentDetails.FirstOrDefault(p => p.EquipmentId == equipment.Id);
                if (equip is null)
                {
                    lab.EquipmentDetails.Add(GetEquipmentDetails(equipment));
                }
            }
        }

        private async Task<UCLabEquipmentTab> GetLabEquipmentAsync(Guid labDataId, string labName)
        {
            // Reuses a tab for the lab or builds one whose DataContext is itself. Unlike
            // AddLabEquipmentAsync, the caller adds it to LabDetailsTabs and duplicate equipment
            // ids are not filtered.
            UCLabEquipmentTab? labTab = LabDetailsTabs.SingleOrDefault(p => p.LabId == labDataId);
            if (labTab is null)
            {
                labTab = new UCLabEquipmentTab(labName)
                {
                    LabId = labDataId,
                    LabName = labName,
                    LabParameter = new KeyValuePair<Guid, string>(labDataId, labName),
                    EquipmentCommand = EquipmentMenuCommand,
                    LabDetailsCommand = LabDetailsCommand,
                    Name = "labName"
                };
                labTab.DataContext = labTab;

            }
            labTab.EquipmentDetails = [];
            foreach (EquipmentDetails equipment in await _data.EquipmentListAsync(labDataId))
            {
                labTab.EquipmentDetails.Add(GetEquipmentDetails(equipment));
            }
            return labTab;
        }

        private async Task UpdateEquipmentAsync(Guid eqId)
        {
            // Refreshes only the first tile found with this equipment id; an id that is on no tile
            // does nothing.
            foreach (UCLabEquipmentTab ucLabEquipmentTab in LabDetailsTabs)
            {
                UCEquipmentDetails? details = ucLabEquipmentTab.EquipmentDetails.FirstOrDefault(p => p.EquipmentId == eqId);
                if (details != null)
                {
                    await UpdateEquipmentAsync(details);
                    return;
                }
            }
        }
        private async Task UpdateEquipmentAsync(UCEquipmentDetails eq)
        {
            // A null status leaves the tile as it is; otherwise aim, status, count and last date
            // are copied onto it.
            EqStatus? status = await _data.GetStatusAsync(eq.EquipmentId);
            if (status is null)
            {
                return;
            }

            eq.Aim = status.aim;
            eq.Status = status.status;
            eq.Count = status.count;
            eq.LastDateTime = status.lastDate;

        }


        private UCEquipmentDetails GetEquipmentDetails(EquipmentDetails equipment)
        {
            // Every tile gets EquipmentActionCommand, so its buttons route back to
            // OnEquipmentAction with the tile as the key.
            return new UCEquipmentDetails()
            {
                Aim = equipment.Aim,
                EquipmentName = equipment.Name,
                EquipmentId = equipment.Id,
                EquipmentType = equipment.Type,
                ButtonCommand = EquipmentActionCommand,
                LastDateTime = equipment.LastDateTime,
                Count = equipment.Count,
                Status = equipment.Status
            };
        }

        private async Task OnLabDetails(object? obj)
        {
            // A boxed Guid edits that lab; any other value, null included, opens the dialog for a
            // new lab.
            if (obj is Guid guid)
            {
                await GetNewLabDetail(guid);
            }
            else
            {
                await GetNewLabDetail();
            }


        }
        public async Task GetNewLabDetail(Guid? labId = null)
        {

            // A new-lab dialog always reloads the tabs afterwards, whereas an edit reloads only
            // when LabDetails reports IsUpdated.
            if (labId is null)
            {
                LabDetails labDetails = new();
                labDetails.ShowDialog();
                await GetLabEquipmentAsync(Settings.Default.DataFile);

            }
            else
            {
                LabDetails labDetails = new((Guid)labId);
                labDetails.ShowDialog();
                if (labDetails.IsUpdated)
                {
                    await GetLabEquipmentAsync(Settings.Default.DataFile);
                }
            }
        }
        private bool CanMenu(object? arg)
        {
            return true;
        }
        private void OnMenu(object? obj)
        {
        }

        public UCLabEquipmentTab? SelectedLabTab
        {
            get => _selectedLabTab;
            set => SetProperty(ref _selectedLabTab, value);
        }


        public void Dispose()
        {
            // Closes the shared densitometer when one is configured. Open charts are not closed
            // here; CloseCharts does that.
            Densitometer?.Close();
        }

        /// <summary>
        /// Checks the registration status asynchronously and logs any errors.
        /// </summary>
        /// <returns>A task that represents the asynchronous operation. The task result contains a boolean indicating whether the registration is valid.</returns>
        public async Task<bool> CheckRegistrationAsync()
        {
            // Starts as null so that a thrown lookup is treated like a null answer.
            bool? regSuccess = null;
            try
            {
                // Because of ConfigureAwait(false), the code after this await may resume off the
                // UI thread.
                regSuccess = await _registrationUser.GetRegistrationAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "An error occurred while checking registration.");
            }
            // Null counts as registered and keeps the app running; only an explicit false shows
            // the message and returns false.
            if (regSuccess is null)
            {
                return true;
            }
            if (regSuccess.Value == false)
            {
                MessageBox.Show("This app is not registered and will now close", "Registration", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            return true;
        }

        public async Task<bool> CheckRegistry()
        {
            // Returns false when the registry items cannot be read or lack a license or user.
            // Otherwise it registers the site, seeds a lab and equipment into an empty database
            // and copies license, user and owner into settings.
            RegistryItems regItems;
            try
            {
                regItems = _registryData.GetRegItems();
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "An error occurred while retrieving registry items.");
                return false;
            }

            if (string.IsNullOrEmpty(regItems.lic))
            {
                return false;
            }
            if (string.IsNullOrEmpty(regItems.user))
            {
                return false;
            }
            this._logger.LogInformation("Properties.Settings.Default.SiteId= {SiteId}", Settings.Default.SiteId);
            // The site is checked with the registry's user and license rather than the stored
            // ones.
            await CheckSiteId(Settings.Default.SiteId, regItems.user, regItems.lic);
            this._logger.LogInformation("Retrieved registry items: Lab={Lab}, User={User}, ControlStrip={ControlStrip}, Processor={Processor}", regItems.lab, regItems.user, regItems.controlstrip, regItems.processor);

            var labEqCount = await _data.GetLabCountAsync();
            // A lab is added only when the data layer reports no lab id and the registry names a
            // lab. The new id, or null if adding failed, feeds the equipment step below.
            if (labEqCount.Item1 is null && !string.IsNullOrEmpty(regItems.lab) && !string.IsNullOrEmpty(regItems.user))
            {
                labEqCount.Item1 = await AddLabAsync(regItems.lab, regItems.user);
            }
            // Equipment is added only when the count is 0, a lab id is known (existing or just
            // added) and the registry names both a control strip and a processor.
            if (labEqCount.Item2 == 0)
            {
                if (labEqCount.Item1 is not null && !string.IsNullOrEmpty(regItems.controlstrip) && !string.IsNullOrEmpty(regItems.processor))
                {
                    this._logger.LogInformation("Lab ID is available and equipment count is zero, adding equipment.");
                    await AddEquipmentAsync(labEqCount.Item1.Value, regItems.controlstrip, regItems.processor);
                }
            }
            if (regItems.lic != null)
            {
                // A new license replaces KeyCode and resets LastCheck to DateTime.MinValue; an
                // unchanged license keeps LastCheck as it is.
                if (Settings.Default.KeyCode != regItems.lic)
                {
                    Settings.Default.KeyCode = regItems.lic;
                    Settings.Default.LastCheck = DateTime.MinValue;
                    this._logger.LogInformation("Registry license changed. Last check reset.");
                }

                if (regItems.user != null)
                {
                    Settings.Default.UserName = regItems.user;
                }
            }
            // A null Owner is stored as an empty string.
            Settings.Default.Owner = regItems.Owner ?? string.Empty;
            return true;
        }
        private async Task<Guid?> AddLabAsync(string labReg, string user)
        {
            // The registry lab name fills both name arguments and the user fills both user
            // arguments under the current SiteId.
            Guid newLabId = Guid.NewGuid();
            this._logger.LogInformation("Adding a new lab with name: {LabName} and user: {User}", labReg, user);
            try
            {
                return await _data.AddUpdateLabdetailsAsync(newLabId, Settings.Default.SiteId, labReg, labReg, user, user, "");

            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Failed to add a lab");
            }
            // A failed add is logged and yields null, so CheckRegistry then skips the equipment
            // step.
            return null;

        }
        private async Task AddEquipmentAsync(Guid labId, string controlStrip, string processor)
        {
            this._logger.LogInformation("Adding a new equipment with lab ID: {LabId}, control strip: {ControlStrip}, processor: {Processor}", labId, controlStrip, processor);
            try
            {
                // The processor value is passed twice. A failure is only logged, and the caller is
                // not told.
                await _data.AddNewEquipmentAsync(labId, controlStrip, processor, processor, "");
            }
            catch (Exception ex)
            {
                this._logger.LogError(ex, "Failed to add an equipment");
            }
        }
    }
}
