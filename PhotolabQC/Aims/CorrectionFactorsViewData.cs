/*
 * Edits named sets of correction factors, called offsets, for a control strip chosen in
 * ControlStripsViewData. Selecting a strip loads its variant names, choosing a variant loads that
 * variant's offset names, and choosing an offset loads the strip's control values, applies the
 * stored factors and lists the aims that use them. The Add, Save and Delete commands act on this
 * state through the shared fields _selectedControlStrip, _selectedVariant and _selectedOffset. A
 * strip must be set before values can be loaded or saved. Changes to the selection, the name or
 * any value's properties call NotifyCanExecuteChanged so the commands' enabled state follows the
 * data.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Calculation;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PhotoLabQc.Aims;

public sealed class CorrectionFactorsViewData : ObservableObject
{
    private KeyValuePair<Guid, string>? _selectedVariant;
    private ControlStripItem _selectedControlStrip;
    private KeyValuePair<Guid, string>? _selectedOffset;

    public IRelayCommand AddCommand { get; set; }
    public IRelayCommand SaveCommand { get; set; }
    public IRelayCommand DeleteCommand { get; set; }
    public IRelayCommand VariantSelectedCommand { get; }
    public IRelayCommand OffsetSelectedCommand { get; }

    public CorrectionFactorsViewData()
    {
        _logger = ServiceHelper.Services.GetService<ILogger<CorrectionFactorsViewData>>();
        // CanExecute predicates are re-queried only when NotifyCanExecuteChanged is called, which
        // is why the setters and handlers below call it after every relevant change.
        SaveCommand = new AsyncRelayCommand(OnSaveAsync, CanSave);
        DeleteCommand = new AsyncRelayCommand(OnDeleteAsync, CanDelete);
        AddCommand = new AsyncRelayCommand(OnAdd, CanAdd);
        VariantSelectedCommand = new AsyncRelayCommand<object>(OnVariantSelected);
        OffsetSelectedCommand = new AsyncRelayCommand<object>(OnOffsetSelected);
    }
    private Dictionary<Guid, string> _variantNames = new Dictionary<Guid, string>();
    private IList<DensitySettingValue> _offsetsValues = new List<DensitySettingValue>();
    private string _processType = string.Empty;
    private Dictionary<Guid, string> _offsetNames = new Dictionary<Guid, string>();

    /// <summary>
    /// Write-only: assigning subscribes to every property change the strip view data raises. The
    /// handler then reads its current SelectedControlStripItem, whichever property changed.
    /// </summary>
    public ControlStripsViewData controlStripsViewData
    {
        set
        {
            value.PropertyChanged += _controlStripsViewData_PropertyChanged;
        }
    }

    private void _controlStripsViewData_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // An event handler cannot await, so the async work runs detached and catches its own
        // exceptions below instead of losing them in the discarded task.
        _ = _controlStripsViewData_PropertyChangedAsync(sender, e);
    }

    async Task _controlStripsViewData_PropertyChangedAsync(object sender, PropertyChangedEventArgs e)
    {
        if (sender is ControlStripsViewData controlStripsViewData)
        {
            try
            {
                // Exceptions thrown while loading variant names surface here, where they are
                // logged and shown.
                await SetSelectedControlStrip(controlStripsViewData.SelectedControlStripItem);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "An error occurred while loading control strip data.");
                System.Windows.MessageBox.Show("An error occurred while loading control strip data.", "Error",
                                               System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
    }

    /// <summary>
    /// Needs a strip; when the strip has variants a selected variant is also required, otherwise
    /// adding is allowed with no variant selected.
    /// </summary>
    private bool CanAdd()
    {
        if (_selectedControlStrip == null) return false;
        if (VariantNames.Any())
        { 
            if (SelectedVariant == null) return false;
        }
        return true;
    }

    /// <summary>
    /// Clearing the selected offset makes the next save generate a new Guid in SaveFactors.
    /// Emptying the name keeps Save disabled until a name is typed. Fresh control values for the
    /// strip then replace any list being edited.
    /// </summary>
    private async Task OnAdd()
    {
        _selectedOffset = null;
        NewName = string.Empty;
        var dataService = ServiceHelper.Services.GetService<IData>();
        if (_selectedControlStrip != null)
            OffsetsValues = await dataService.ControlValuesAsync(_selectedControlStrip.Id);
    }

    /// <summary>
    /// AssociatedAims is filled in GetCorrFactorValues for the loaded offset, so Delete stays
    /// disabled while any aim uses it.
    /// </summary>
    private bool CanDelete()
    {
        if (!OffsetsValues.Any()) return false;
        if (AssociatedAims.Any()) return false;
        return true;
    }

    private async Task OnDeleteAsync()
    {
        // Checks and deletes the selected factor set.
        if (_selectedOffset is { } offset)
        {
            string name = offset.Value;
            var data = ServiceHelper.Services.GetService<IData>() ?? throw new Exception("Data service not available");
            // Usage is checked again against the data service at delete time, independently of the
            // AssociatedAims loaded earlier.
            var usedIn = await data.GetCorrFactorsAimsAsync(offset.Key);
            if (usedIn.Any())
            {
                var aimsList = new StringBuilder();
                foreach (var aim in usedIn)
                {
                    aimsList.AppendLine(aim);
                }
                // One aim gives "this aim", and three give "3 aims".
                string aimsText = usedIn.Count == 1 ? "this aim" : $"{usedIn.Count} aims";
                _ = System.Windows.MessageBox.Show($"Cannot delete this adjust offset, it is used in {aimsText}:{Environment.NewLine}{aimsList}",
                                               "Delete", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning,
                                               System.Windows.MessageBoxResult.OK);
                return;
            }
            // No is the default result, so only an explicit Yes goes on to the delete.
            if (System.Windows.MessageBox.Show("Delete " + name + "?", "Delete", System.Windows.MessageBoxButton.YesNo,
                                           System.Windows.MessageBoxImage.Question, System.Windows.MessageBoxResult.No)
                != System.Windows.MessageBoxResult.Yes)
                return;
            if (await data.DeleteFactors(offset.Key))
            {
                // Reloading clears the edited values and refreshes the variant names for the
                // current strip.
                await GetDensitySettingValues();
                _ = System.Windows.MessageBox.Show(name + " Deleted", "Delete",
                                                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
                _ = System.Windows.MessageBox.Show(name + " Not Deleted", "Delete",
                                                   System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }

    /// <summary>
    /// OffsetsValues is checked for null before Any is called on it.
    /// </summary>
    private bool CanSave()
    {
        if (OffsetsValues == null) return false;
        // A name and at least one value are needed, and every value must be fully set.
        if (!OffsetsValues.Any() || string.IsNullOrEmpty(NewName)) return false;
        if (OffsetsValues.All(p => p.AllSet)) return true;
        return false;
    }

    private async Task OnSaveAsync()
    {
        // The AllSet check is repeated because the command can run after values changed. The
        // variant list is reloaded only when the save succeeded.
        if (OffsetsValues.All(p => p.AllSet))
            if (await SaveFactors())
                await GetDensitySettingValues();
    }

    private async Task<bool> SaveFactors()
    {
        if (_selectedControlStrip == null) return false;
        var dataService = ServiceHelper.Services.GetService<IData>()
                          ?? throw new Exception("Data service not available");
        {
            // With an offset selected the save overwrites it under the same key. With none
            // selected, for example after OnAdd or a variant switch, a new offset is created.
            var id = _selectedOffset is { } offsetValue ? offsetValue.Key : Guid.NewGuid();
            var name = NewName;
            // The variant key is null when nothing is selected, which CanAdd allows for strips
            // that have no variants.
            var variantId = _selectedVariant is { } variantValue ? variantValue.Key : (Guid?)null;
            if (OffsetsValues == null) return true;
            var result =
                await dataService.SaveFactors(id, _selectedControlStrip.Id, name, variantId, OffsetsValues);
            // A false result shows an error and returns false, so OnSaveAsync skips the reload.
            switch (result)
            {
                case true:
                    _ = System.Windows.MessageBox.Show("Saved", "Save",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
                    break;
                case false:
                    _ = System.Windows.MessageBox.Show("Not Saved", "Error",
                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
            }
        }
        return true;
    }
    /// <summary>
    /// The property-changed handler fires for any property of the strip view data, so this Equals
    /// guard stops a reload when the strip itself has not changed. Values load before
    /// _selectedControlStrip is assigned, which is why the id is passed explicitly. A null strip
    /// leaves ProcessType unchanged. The name becomes null, so Save is disabled after every strip
    /// change.
    /// </summary>
    async Task SetSelectedControlStrip(ControlStripItem controlStripItem)
    {
        if (Equals(controlStripItem, _selectedControlStrip)) return;
        if (controlStripItem != null)
        {
            await GetDensitySettingValues(controlStripItem.Id);
            ProcessType = controlStripItem.NPR;
        }
        else
            await GetDensitySettingValues(null);
        NewName = null;
        NewAdjName = null;
        _selectedControlStrip = controlStripItem;
        AddCommand.NotifyCanExecuteChanged();
    }

    public Dictionary<Guid, string> VariantNames
    {
        get => _variantNames;
        set
        {
            // Equals compares references, so a new dictionary with the same content still
            // notifies.
            if (Equals(value, _variantNames)) return;
            _variantNames = value;
            OnPropertyChanged(nameof(VariantNames));
            // Offset names depend on the chosen variant, so the binding is told to refresh them
            // too.
            OnPropertyChanged(nameof(OffsetNames));
        }
    }

    public Dictionary<Guid, string> OffsetNames
    {
        get => _offsetNames;
        set
        {
            if (Equals(value, _offsetNames)) return;
            _offsetNames = value;
            OnPropertyChanged(nameof(OffsetNames));
        }
    }

    public IList<DensitySettingValue> OffsetsValues
    {
        get => _offsetsValues;
        set
        {
            if (Equals(value, _offsetsValues)) return;
            _offsetsValues = value;
            // Every item gets a handler, so editing any single value re-evaluates Save.
            if (_offsetsValues.Any())
            {
                foreach (var densitySettingValue in _offsetsValues)
                    densitySettingValue.PropertyChanged += OffsetsValue_PropertyChanged;
            }
            OnPropertyChanged(nameof(OffsetsValues));
            // Delete and Save both depend on whether values are loaded.
            DeleteCommand.NotifyCanExecuteChanged();
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    private void OffsetsValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        SaveCommand.NotifyCanExecuteChanged();
    }

    private IList<string> _associatedAims = new List<string>();
    public IList<string> AssociatedAims
    {
        get => _associatedAims;
        private set
        {
            if (Equals(value, _associatedAims)) return;
            _associatedAims = value;
            OnPropertyChanged(nameof(AssociatedAims));
        }
    }

    public string ProcessType
    {
        get => _processType;
        set
        {
            if (value == _processType) return;
            _processType = value;
            OnPropertyChanged(nameof(ProcessType));
        }
    }
    private string? _newAdjName;
    private string NewAdjName
    {
        get => _newAdjName;
        set => _newAdjName = value;
    }

    private string? _newName = null;
    public string NewName
    {
        get => _newName;
        set
        {
            if (value == _newName) return;
            _newName = value;
            OnPropertyChanged(nameof(NewName));
            SaveCommand.NotifyCanExecuteChanged();
        }
    }
    private ILogger _logger;
    private async Task OnVariantSelected(object? selected)
    {
        // The cast gives null for a null selection or for anything that is not a Guid and string
        // pair, which is handled as a cleared variant.
        KeyValuePair<Guid, string>? selectedVariant = selected as KeyValuePair<Guid, string>?;
        if (!selectedVariant.HasValue)
        {
            OffsetNames = new Dictionary<Guid, string>();
            AssociatedAims = new List<string>();
        }
        else
        {
            Dictionary<Guid, string> variants = await GetCorrFactorVariantValues(selectedVariant!.Value.Key);
            OffsetNames = variants;
        }
        // Switching variant starts a blank name and drops the offset of the previous variant, so
        // a save makes a new offset.
        NewName = string.Empty;
        _selectedOffset = null;
        OnPropertyChanged(nameof(SelectedOffset));
        _selectedVariant = selectedVariant;
        OnPropertyChanged(nameof(SelectedVariant));

        DeleteCommand.NotifyCanExecuteChanged();
        AddCommand.NotifyCanExecuteChanged();
    }

    public KeyValuePair<Guid, string>? SelectedVariant => _selectedVariant;

    /// <summary>
    /// Selecting the offset already chosen returns early without reloading. A null selection clears
    /// only the aims and keeps the loaded values and name.
    /// </summary>
    private async Task OnOffsetSelected(object? selected)
    {
        KeyValuePair<Guid, string>? selectedOffset = selected as KeyValuePair<Guid, string>?;
        if (selectedOffset == null)
        {
            AssociatedAims = new List<string>();
        }
        else
        {
            if (selectedOffset.Equals(_selectedOffset)) return;
            var adjustOffsets = await GetCorrFactorValues(selectedOffset.Value.Key);
            // ToList makes a new list reference, so the setter's Equals guard passes and item
            // handlers are attached.
            OffsetsValues = adjustOffsets.ToList();
            // The offset's display name becomes the editable name, so saving without renaming
            // keeps it.
            NewName = selectedOffset.Value.Value;

        }
        _selectedOffset = selectedOffset;
        OnPropertyChanged(nameof(SelectedOffset));
        DeleteCommand.NotifyCanExecuteChanged();
    }

    public KeyValuePair<Guid, string>? SelectedOffset => _selectedOffset;

    async Task GetDensitySettingValues()
    {
        if (_selectedControlStrip == null) return;
        await GetDensitySettingValues(_selectedControlStrip.Id);
    }
    /// <summary>
    /// Clear mutates the current instances and bypasses the setters, so no notifications or command
    /// re-evaluation happen here. When csid is null the lists simply stay empty.
    /// </summary>
    async Task GetDensitySettingValues(Guid? csid)
    {
        OffsetsValues.Clear();
        VariantNames.Clear();
        if (csid == null) return;
        var dataService = ServiceHelper.Services.GetService<IData>() ?? throw new Exception("Data service not available");
        Dictionary<Guid, string> a =
            await dataService.GetVariantsAsync((Guid)csid);
        // Assigning a new dictionary raises change notifications for both VariantNames and
        // OffsetNames.
        VariantNames = a;
    }
    async Task<Dictionary<Guid, string>> GetCorrFactorVariantValues(Guid? variantId)
    {
        if (variantId == null) return new Dictionary<Guid, string>();
        var dataService = ServiceHelper.Services.GetService<IData>() ?? throw new Exception("Data service not available");
        return await dataService.GetOffsetsAsync((Guid)variantId);
    }
    async Task<IList<DensitySettingValue>> GetCorrFactorValues(Guid? offsetId)
    {
        if (offsetId == null) return new List<DensitySettingValue>();
        // Control values belong to the strip, so nothing can be loaded before a strip is selected.
        if (_selectedControlStrip == null) return new List<DensitySettingValue>();

        var dataService = ServiceHelper.Services.GetService<IData>() ?? throw new Exception("Data service not available");
        var values = await dataService.ControlValuesAsync(_selectedControlStrip.Id);
        // The stored factors of the offset are passed to CalcResults.SetDensityValues together
        // with the strip's freshly loaded control values, which are then returned.
        CalcResults.SetDensityValues(await dataService.CorrectionFactorsValues(offsetId.Value), values);
        foreach (DensitySettingValue value in values)
            value.PropertyChanged += DensitySettingValue_PropertyChanged;

        // Loading the aims here is what drives CanDelete for this offset.
        AssociatedAims = await dataService.GetCorrFactorsAimsAsync(offsetId.Value);
        SaveCommand.NotifyCanExecuteChanged();
        return values;
    }

    private void DensitySettingValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        SaveCommand.NotifyCanExecuteChanged();
    }
}
