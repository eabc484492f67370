/*
 * Shows and edits the equipment of one lab in a WPF window whose view model, EquipmentViewData, is
 * taken from the window's resources. Once the window has loaded, it passes its lab id to the view
 * model, which then loads that lab's equipment through the IData service from ServiceHelper.
 * Choosing an equipment type fills the control strip list, and selecting an equipment item loads
 * the aims for its control strip. The save, assign, rename and delete commands call IData and then
 * reload the equipment list. Their guards are re-queried whenever the bound selection properties
 * change.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommonValues;
using DataValues.Interfaces;
using DataValues.Records;
using InputBox;
using Microsoft.Extensions.Logging;

namespace PhotoLabQc.Equipment;

/// <summary>
/// Interaction logic for Equipment.xaml
/// </summary>
public partial class Equipment : Window
{
    /// <summary>
    /// This is the view model object stored in the window's resources under EquipmentViewData, and
    /// the window calls it directly.
    /// </summary>
    private EquipmentViewData equipmentViewData;
    private Guid _labDetailsID;

    public Equipment(Guid labDetailsID)
    {
        InitializeComponent();

        _labDetailsID = labDetailsID;

        // This must come after InitializeComponent, because the XAML resources exist only once the
        // markup is loaded. The cast throws if the resource has another type.
        equipmentViewData = (EquipmentViewData)Resources["EquipmentViewData"];
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Equipment_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The returned task is not awaited, so the window appears before the list is filled, and a
        // false result from a failed load is discarded.
        equipmentViewData.SetLabId(_labDetailsID); //set the _labId, get the equipment for this lab
    }
}

public partial class EquipmentViewData : ObservableObject
{
    private readonly ILogger _logger;

    public EquipmentViewData()
    {
        // The constructor takes no arguments, so the logger comes from the shared service
        // provider. GetRequiredService throws if no logger is registered.
        _logger = ServiceHelper.Services.GetRequiredService<ILogger<EquipmentViewData>>();

        // Each command pairs an async action with a guard. The NotifyCanExecuteChangedFor
        // attributes on the properties below make the guards run again.
        SaveCommand = new AsyncRelayCommand(OnSaveAsync, CanSave);
        AssignCommand = new AsyncRelayCommand(OnAssignAsync, CanAssign);
        DeleteCommand = new AsyncRelayCommand(OnDeleteAsync, CanDelete);
        RenameCommand = new AsyncRelayCommand(OnRenameAsync, CanRename);
    }

    private bool CanRename() => SelectedEquipmentDetails is not null;

    private async Task OnRenameAsync()
    {
        // The null check is repeated because the selection can change between the guard running
        // and the command executing.
        if (SelectedEquipmentDetails is null) return;
        InputBox6 inputBox = new("Rename equipment", $"Rename {SelectedEquipmentDetails.Name}");
        // Any dialog result other than true, such as a cancel, leaves the name unchanged.
        if (inputBox.ShowDialog() != true) return;
        var data = ServiceHelper.Services.GetService<IData>();
        if (data is null) throw new Exception("Data service not available");
        (bool success, string messages) = await data.RenameEquipment(SelectedEquipmentDetails.Id, inputBox.Input);
        // On failure the data layer's message is shown and the list is not reloaded.
        if (!success)
        {
            MessageBox.Show(messages, "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        await GetEquipmentAsync();
    }

    private bool CanDelete() => SelectedEquipmentDetails is not null;

    private async Task OnDeleteAsync()
    {
        if (SelectedEquipmentDetails is null) return;
        // No is the default button, so only an explicit Yes deletes.
        if (MessageBox.Show($"Delete {SelectedEquipmentDetails.Name}", "Delete", MessageBoxButton.YesNo,
                MessageBoxImage.Question, MessageBoxResult.No)
            != MessageBoxResult.Yes) return;

        IData? data = ServiceHelper.Services.GetService<IData>();
        if (data is null) throw new Exception("Data service not available");
        await data.DeleteEquipment(SelectedEquipmentDetails.Id);
        await GetEquipmentAsync();
    }

    public ObservableCollection<EquipmentDetails> EquipmentList { get; set; } = new();
    public ObservableCollection<AimData> AimData { get; set; } = new();

    public ObservableCollection<ControlStripItem> ControlstripTypes { get; set; } = new();

    /// <summary>
    /// Only this property notifies RenameCommand. Its change handler also loads the aims for the
    /// selected item's control strip.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))] [NotifyCanExecuteChangedFor(nameof(RenameCommand))]
    private EquipmentDetails? _selectedEquipmentDetails;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private EquipmentDetails? _selectedEquipmentDetailsSuccess;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private AimData? _selectedAimData;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private bool _clearAim;

    private Guid _labId;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private KeyValuePair<string, string> _selectedEquipmentType;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private ControlStripItem? _selectedControlStripItem;

    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(SaveCommand))] [NotifyCanExecuteChangedFor(nameof(AssignCommand))] [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
    private string _equipmentName = string.Empty;

    private string _saveText = string.Empty;

    public IRelayCommand SaveCommand { get; set; }
    public IRelayCommand AssignCommand { get; set; }
    public IRelayCommand DeleteCommand { get; set; }
    public IRelayCommand RenameCommand { get; set; }

    private bool CanSave()
    {
        if (string.IsNullOrWhiteSpace(EquipmentName)) return false;
        if (SelectedControlStripItem is null) return false;
        // CanSave runs each time SaveCommand's state is re-queried, so typing a name replaces an
        // earlier result text with the prompt.
        SaveText = "Click Save"; //clear the success or fail text from previous attempts
        return true;
    }

    public string SaveText
    {
        get => _saveText;
        set
        {
            if (value == _saveText) return;
            _saveText = value;
            OnPropertyChanged();
        }
    }

    private bool CanAssign()
    {
        // With ClearAim set, the command is enabled even when nothing is selected. OnAssignAsync
        // then stops at its own null check.
        if (ClearAim) return true;
        if (SelectedEquipmentDetails is null) return false;
        if (SelectedAimData is null) return false;
        // Assigning the aim the equipment already has is not offered.
        if (SelectedAimData.Aim == SelectedEquipmentDetails.Aim) return false;
        return true;
    }

    private async Task OnAssignAsync()
    {
        if (SelectedEquipmentDetails is null) return;
        Guid eqId = SelectedEquipmentDetails.Id;
        var data = ServiceHelper.Services.GetService<IData>();
        if (data is null) throw new Exception("Data service not available");
        // Clear aim writes no aim (Guid.Empty). Otherwise, with no aim selected nothing is written
        // and only the list is reloaded.
        if (ClearAim)
            await data.AssignEquipmentAimId(eqId, Guid.Empty);
        else if (SelectedAimData is not null)
        {
            Guid csaimId = SelectedAimData.Id;
            await data.AssignEquipmentAimId(eqId, csaimId);
        }

        await GetEquipmentAsync();
        // The list was refilled from the data service, so the item is looked up again by Id, and
        // the selection becomes null if it is gone. Setting it also reloads the aims.
        SelectedEquipmentDetails = EquipmentList.FirstOrDefault(details => details.Id == eqId);
    }

    private async Task OnSaveAsync()
    {
        if (SelectedControlStripItem is null) return;
        // If no type has been chosen, this is the default pair's Value, which is null.
        var equipmentType = SelectedEquipmentType.Value;
        var data = ServiceHelper.Services.GetService<IData>();
        if (data is null) throw new Exception("Data service not available");
        (bool success, string messages) = await data.AddNewEquipmentAsync(_labId, SelectedControlStripItem.Id, EquipmentName, equipmentType, EquipmentName, "");
        if (success)
        {
            SaveText = $"{EquipmentName} saved";
        }
        else
        {
            SaveText = $"{EquipmentName} NOT saved: {messages}";
        }

        // Clearing the name makes CanSave fail at its first check, before it writes SaveText. The
        // saved or NOT saved text therefore stays until a new name is typed.
        EquipmentName = ""; //clear the equipment name
        await GetEquipmentAsync();
    }

    private async Task<bool> GetEquipmentAsync()
    {
        IList<EquipmentDetails> equipmentDetails;
        try
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data is null) throw new Exception("Data service not available");
            equipmentDetails = await data.EquipmentListAsync(_labId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while fetching equipment data.");
            // On failure the existing list is left as it was and only the error is logged.
            return false;
        }

        EquipmentList.Clear();
        foreach (EquipmentDetails item in equipmentDetails)
            EquipmentList.Add(item);

        // EqInstalled is computed from EquipmentList, so its change has to be raised by hand after
        // the refill.
        OnPropertyChanged("EqInstalled");
        return true;
    }

    private async Task<bool> GetAims(Guid csId)
    {
        List<AimData>? aims;
        try
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data is null) throw new Exception("Data service not available");
            aims = await data.GetCsAimsAsync(csId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while fetching aim data.");
            // As with the equipment list, a failed fetch keeps the previous aims.
            return false;
        }

        AimData.Clear();
        foreach (AimData item in aims)
            AimData.Add(item);
        return true;
    }

    /// <summary>
    /// Every selection change goes through here, including the reselection after an assign.
    /// </summary>
    async partial void OnSelectedEquipmentDetailsChanged(EquipmentDetails? value) => await SetSelectedEquipmentDetailsAsync(value);

    partial void OnSelectedEquipmentTypeChanged(KeyValuePair<string, string> value)
    {
        var data = ServiceHelper.Services.GetService<IData>();
        if (data is null) throw new Exception("Data service not available");
        // This filter runs synchronously. It keeps only control strips whose NPR equals the chosen
        // type's Value, and the list is rebuilt from scratch each time.
        List<ControlStripItem>? controlstripTypes = data.ControlStrips().Where(p => p.NPR == value.Value).ToList(); 
        ControlstripTypes.Clear();
        foreach (ControlStripItem item in controlstripTypes)
        {
            ControlstripTypes.Add(item);
        }
    }

    private async Task<EquipmentDetails?> SetSelectedEquipmentDetailsAsync(EquipmentDetails? equipmentDetails)
    {
        // A null selection leaves the previously loaded aims in place.
        if (equipmentDetails is not null)
        {
            await GetAims(equipmentDetails.ControlstripId);
        }
        return equipmentDetails;
    }

    public async Task<bool> SetLabId(Guid value)
    {
        // _labId starts as Guid.Empty, so a first call with Guid.Empty returns true without
        // loading anything. Repeating the same id also skips the reload.
        if (value.Equals(_labId)) return true;
        _labId = value;
        return await GetEquipmentAsync();
    }

    public Dictionary<string, string> EquipmentTypes => ProcessType.EquipmentTypes;

    /// <summary>
    /// This is true once at least one item is loaded. GetEquipmentAsync raises its change
    /// notification.
    /// </summary>
    public bool EqInstalled => EquipmentList.Any();
}
