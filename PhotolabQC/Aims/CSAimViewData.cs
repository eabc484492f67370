/*
 * Edits an aim for a control strip: it loads the strip's reference, correction, adjustment and aim
 * rows from IData, recalculates the aim whenever an input changes, and saves the result. The
 * GetData overload that takes an aim id loads an existing aim, then lays its stored readings over
 * the rows that the four-argument GetData set up for the strip. That four-argument GetData ends by
 * attaching change handlers. Recalculation runs CalcResult, which sums reference, correction and
 * adjustment per step into AimCalcValues, then CalcAim, which applies the strip's formulas into
 * AimValues; neither acts until LoadedData is true. The shared row field ties densitometer
 * readings, cursor moves and the input windows to one reference row.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Calculation;
using DataValues.Extensions;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.Logging;
using System.ComponentModel;
using System.Windows;
using PhotoLabQc.MultiInput;
using PhotoLabQc.ControlStrips;
using PhotoLabQc.ViewData;

namespace PhotoLabQc.Aims;

public class CSAimViewData : ObservableObject
{
    public delegate void CloseDel(object sender, bool close);

    /// <summary>
    /// Public and nullable: DensOpenOrClose and InputDensities_InputFinished do nothing while it is
    /// null.
    /// </summary>
    public Densitometer.Densitometer? _densitometerInput;

    /// <summary>
    /// Only wires the commands; no data is loaded until a GetData overload is awaited. The select
    /// commands take an object from the view and check its type themselves.
    /// </summary>
    public CSAimViewData(ILogger<CSAimViewData> logger, DataValues.Interfaces.IData data)
    {
        _logger = logger;
        _data = data;
        SaveCommand = new AsyncRelayCommand(OnSave, CanSave);
        CancelCommand = new RelayCommand(OnCancel, CanCancel);
        InputDensitiesCommand = new RelayCommand(OnInput, CanInput);
        SelectedAdjustCommand = new AsyncRelayCommand<object>(OnSelectedAdjust);
        SelectedReferenceCommand = new AsyncRelayCommand<object>(OnSelectReference);
    }

    public IRelayCommand SaveCommand { get; set; }

    public IRelayCommand CancelCommand { get; set; }

    public IRelayCommand InputDensitiesCommand { get; set; }

    public IRelayCommand SelectedAdjustCommand { get; set; }
    public IRelayCommand SelectedReferenceCommand { get; set; }

    /// <summary>
    /// Starts as an empty instance, so a new aim has details to fill in OnSave. GetData by aim id
    /// replaces it with the stored aim, and if that lookup returns null, OnSave returns without
    /// saving.
    /// </summary>
    private DataValues.Interfaces.AimDetails? _aimDetails = new();

    public event CloseDel? OnClose;

    private readonly ILogger<CSAimViewData> _logger;
    private readonly DataValues.Interfaces.IData _data;
    /// <summary>
    /// Gate for every recalculation path. This class never sets it, so edits only recalculate after
    /// a caller sets it to true.
    /// </summary>
    public bool LoadedData;
    private Guid SiteId;
    /// <summary>
    /// Formulas for the control strip, loaded in GetData and applied by CalcAim to turn summed step
    /// values into aim readings.
    /// </summary>
    private List<ControlResult> ControlFormula = [];
    
    /// <summary>
    /// Numeric snapshot of the aim readings taken when the strip loads, kept apart from the
    /// editable AimValues.
    /// </summary>
    private List<DensityReading> AimValuesOriginal { get; set; } = [];
    private MultiInput.InputDensities? inputDensities;
    private string? _processType;
    public string? ProcessType
    {
        get => _processType;
        set => SetProperty(ref _processType, value);
    }

    private IList<DensitySettingValue> _refDensitySettingInputValues = [];
    public IList<DensitySettingValue> RefDensitySettingInputValues
    {
        get => _refDensitySettingInputValues;
        set => SetProperty(ref _refDensitySettingInputValues, value);
    }

    private IList<DensitySettingValue> _correctionValues = [];
    public IList<DensitySettingValue> CorrectionValues
    {
        get => _correctionValues;
        set => SetProperty(ref _correctionValues, value);
    }

    private IList<DensitySettingValue> _adjustmentValues = [];
    public IList<DensitySettingValue> AdjustmentValues
    {
        get => _adjustmentValues;
        set => SetProperty(ref _adjustmentValues, value);
    }

    private IList<DensitySettingValue> _aimValues = [];
    public IList<DensitySettingValue> AimValues
    {
        get => _aimValues;
        set => SetProperty(ref _aimValues, value);
    }

    private Dictionary<Guid, string> _adjustNames = [];
    public Dictionary<Guid, string> AdjustNames
    {
        get => _adjustNames;
        set => SetProperty(ref _adjustNames, value);
    }

    private Dictionary<Guid, string> _references = [];
    public Dictionary<Guid, string> References
    {
        get => _references;
        set => SetProperty(ref _references, value);
    }

    private IList<DensitySettingValue> _aimCalcValues = [];
    public IList<DensitySettingValue> AimCalcValues
    {
        get => _aimCalcValues;
        set => SetProperty(ref _aimCalcValues, value);
    }

    private string? _aim;
    public string? Aim
    {
        get => _aim;
        set
        {
            // CsCode is raised as well so bindings that depend on the aim re-read it, and the Save
            // button is re-evaluated because CanSave depends on this state.
            SetProperty(ref _aim, value);
            OnPropertyChanged(nameof(CsCode));
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    private string _aimMessage = "Aim must be unique";
    public string AimMessage
    {
        get => _aimMessage;
        set => SetProperty(ref _aimMessage, value);
    }

    private string? _csCode;
    public string? CsCode
    {
        get => _csCode;
        set
        {
            SetProperty(ref _csCode, value);
            SaveCommand.NotifyCanExecuteChanged();
        }
    }

    private Guid? _selectedReferenceId;
    public Guid? SelectedReferenceId
    {
        get => _selectedReferenceId;
        private set => SetProperty(ref _selectedReferenceId, value);
    }
    private void OnSelectedReferenceChanged(Guid? value)
    {
        AimMessage = string.Empty;
        CalcResultsAim();
    }
    /// <summary>
    /// Only a KeyValuePair is accepted. Its key is compared with the selected id, so reselecting
    /// the current reference keeps the entered readings.
    /// </summary>
    private async Task OnSelectReference(object? arg)
    {
        if (arg is not KeyValuePair<Guid, string> value)
            return;

        if (value.Key == SelectedReferenceId)
        {
            return;
        }

        IList<DensitySettingValue> refValues = await _data.GetReferenceStripAsync(value.Key);
        RefDensitySettingInputValues = refValues;
        // The new list is watched, as SetEvents watches the first, so edits recalculate the aim.
        foreach (DensitySettingValue refValue in refValues)
        {
            refValue.PropertyChanged += PaperInputValue_PropertyChanged;
        }
        CalcResultsAim();

        // Stored only after the new list is loaded and recalculated, so the equality check above
        // compares against the reference that is actually shown.
        SelectedReferenceId = value.Key;
    }

    private Guid? _selectedVariantId;
    public Guid? SelectedVariantId
    {
        get => _selectedVariantId;
        set => SetProperty(ref _selectedVariantId, value);
    }
    private void OnSelectedReferenceChanged(Guid? oldValue, Guid? newValue)
    {
        AimMessage = string.Empty;
    }

    private KeyValuePair<Guid, string>? _selectedAdjust;

    public KeyValuePair<Guid, string>? SelectedAdjust
    {
        get => _selectedAdjust;
        private set => SetProperty(ref _selectedAdjust, value);
    }

    public async Task OnSelectedAdjust(object? arg)
    {
        // The as-cast yields null for a null argument and for anything that is not a Guid/string
        // pair, so both take the first branch.
        KeyValuePair<Guid, string>? value = arg as KeyValuePair<Guid, string>?;
        if (value == null)
        {
            await GetDensitySettingValues();
            SelectedAdjustName = string.Empty;
        }
        else if (value.Value.Key == Guid.Empty)
        {
            
            // Guid.Empty is the blank entry GetData adds to AdjustNames, meaning a new adjustment:
            // the current values are cleared in place and the name becomes the aim followed by
            // today's short date.
            await GetAdjustmentValues(null);
            SelectedAdjustName = Aim + " " + DateTime.Now.ToShortDateString();
        }
        else
        {
            await GetAdjustmentValues(value.Value.Key);
            SelectedAdjustName = value.Value.Value;
        }

        // The name setter above already triggers a recalculation; this call recalculates with the
        // adjustment values now loaded.
        CalcResultsAim();
        SelectedAdjust = value;
    }

    private List<DataValues.Interfaces.CodeVariant>? CodesUsed { get; set; }
    private static List<DataValues.Interfaces.AimVariant> AimsUsed { get; set; } = [];
    private string _csName = string.Empty;
    public string CSName
    {
        get => _csName;
        set => SetProperty(ref _csName, value);
    }

    private string? _variantName = string.Empty;
    public string? VariantName
    {
        get => _variantName;
        set => SetProperty(ref _variantName, value);
    }

    private Dictionary<Guid, string> _csVariants = [];
    public Dictionary<Guid, string> CsVariants
    {
        get => _csVariants;
        set => SetProperty(ref _csVariants, value);
    }

    private bool _useCorFactors;
    public bool UseCorFactors
    {
        get => _useCorFactors;
        set
        {
            SetProperty(ref _useCorFactors, value);
            OnUseCorFactorsChanged(value);
        }
    }
    private void OnUseCorFactorsChanged(bool value)
    {
        // While loading, toggling only stores the flag, so GetData can set it before handlers are
        // attached or values exist.
        if (!LoadedData)
            return;
        if (value)
        {
            foreach (DensitySettingValue t in CorrectionValues)
            {
                t.PropertyChanged += InputViewData_PropertyChanged;
            }
        }
        else
        {
            foreach (DensitySettingValue t in CorrectionValues)
            {
                t.PropertyChanged -= InputViewData_PropertyChanged;
            }
        }

        CalcResultsAim();
    }

    private bool _useAdjFactors;
    public bool UseAdjFactors
    {
        get => _useAdjFactors;
        set
        {
            SetProperty(ref _useAdjFactors, value);
            OnUseAdjFactorsChanged(value);
        }
    }
    private void OnUseAdjFactorsChanged(bool value)
    {
        if (!LoadedData)
            return;
        if (value)
        {
            foreach (DensitySettingValue t in AdjustmentValues)
            {
                t.PropertyChanged += InputViewData_PropertyChanged;
            }
        }
        else
        {
            foreach (DensitySettingValue t in AdjustmentValues)
            {
                t.PropertyChanged -= InputViewData_PropertyChanged;
            }
        }
        // Turning adjustments on or off resets the adjustment name to the aim followed by today's
        // short date, which OnSave then uses for the adjustment record.
        SelectedAdjustName = Aim + " " + DateTime.Now.ToShortDateString();
        CalcResultsAim();
    }

    private string? _selectedAdjustName;
    public string? SelectedAdjustName
    {
        get => _selectedAdjustName;
        set
        {
            SetProperty(ref _selectedAdjustName, value);
            OnSelectedAdjustNameChanged(value);
        }
    }
    private void OnSelectedAdjustNameChanged(string? value)
    {
        CalcResultsAim();
    }
    /// <summary>
    /// Enables Save only when a code is set, a variant is chosen if the strip has variants, and
    /// every aim channel not marked Remove holds text that parses as a number.
    /// </summary>
    private bool CanSave()
    {
        if (string.IsNullOrEmpty(CsCode))
        {
            return false;
        }

        if (CsVariants != null && CsVariants.Any() && SelectedVariantId == Guid.Empty)
        {
            return false;
        }
        if (AimValues == null)
        {
            return false;
        }

        // Each of blue, green and red is checked on its own, so one channel marked Remove skips
        // only that channel's check.
        foreach (DensitySettingValue value in AimValues)
        {
            if (value.BackBrushBlu != BrushStatus.Remove && !PhotoLabQc.ControlStrips.Helpers.IsStringDouble(value.BDensity))
            {
                return false;
            }

            if (value.BackBrushGrn != BrushStatus.Remove && !PhotoLabQc.ControlStrips.Helpers.IsStringDouble(value.GDensity))
            {
                return false;
            }

            if (value.BackBrushRed != BrushStatus.Remove && !PhotoLabQc.ControlStrips.Helpers.IsStringDouble(value.RDensity))
            {
                return false;
            }
        }

        return true;
    }

    private async Task OnSave()
    {
        if (_aimDetails == null)
        {
            return;
        }

        // Checks run in order and stop at the first message: aim name, then code, then the numeric
        // readings, which return silently if they cannot be converted.
        if (string.IsNullOrEmpty(Aim))
        {
            _ = MessageBox.Show("Aim cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }
        if (string.IsNullOrEmpty(CsCode))
        {
            _ = MessageBox.Show("Code cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        _aimDetails.Aim = Aim;
        _aimDetails.Code = CsCode;

        IList<DensityReading>? aimValues = CalcResults.GetDensityResult(AimValues);
        if (aimValues == null)
        {
            return;
        }

        IList<DensityReading>? refValues = CalcResults.GetDensityResult(RefDensitySettingInputValues);
        if (refValues == null)
        {
            return;
        }

        // Corrections are sent only when enabled and present; otherwise null is passed to SaveAim.
        IList<DensityReading>? corrFactors = null;
        if (UseCorFactors && CorrectionValues.Any())
        {
            corrFactors = CalcResults.GetDensityResult(CorrectionValues);
        }

        Guid? adjustId = null;
        // The adjustment is saved first because SaveAim needs its id. A selected adjustment passes
        // its key so that record is updated; with no selection, null is passed and the returned id
        // is used.
        if (UseAdjFactors && AdjustmentValues.Any())
        {
            if (string.IsNullOrEmpty(SelectedAdjustName))
            {
                _ = MessageBox.Show("Adjustment name cannot be empty", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var adjustValues = CalcResults.GetDensityResult(AdjustmentValues);

            if (SelectedAdjust != null)
            {
                adjustId = SelectedAdjust.Value.Key;
            }

            adjustId = await _data.SaveAdjust(ControlStripId, adjustId, adjustValues, SelectedAdjustName, "");
            if (adjustId == null)
            {
                _ = MessageBox.Show("There was an error encountered while saving the adjustment data", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
        }

        // The offset source comes from the loaded aim details, so for a new aim it is whatever the
        // empty AimDetails holds. The window closes with true only when SaveAim reports success.
        if (await _data.SaveAim(SiteId, Aim, CsCode, "", ControlStripId, SelectedReferenceId,
                SelectedVariantId, _aimDetails.RefOffsetSourceID, adjustId, aimValues, refValues, corrFactors))
        {
            _ = MessageBox.Show("The data was saved", "Saved", MessageBoxButton.OK, MessageBoxImage.Information);
            OnClose?.Invoke(this, true);
        }
        else
        {
            _ = MessageBox.Show("There was an error encountered while saving the aim data", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void OnCancel()
    {
        OnClose?.Invoke(this, false);
    }


    private bool CanCancel()
    {
        return true;
    }

    private void OnInput()
    {
        // An existing input window is reused while it is still loaded; a closed or never-created
        // one is rebuilt and its finish event subscribed once per instance.
        if (inputDensities == null || !inputDensities.IsLoaded)
        {
            inputDensities = new InputDensities(_densitometerInput!, RefDensitySettingInputValues, ControlStripId, 
                ProcessType!);
            inputDensities.InputFinished += InputDensities_InputFinished;
        }

        inputDensities.Show();
    }

    private bool CanInput()
    {
        return true;
    }
    /// <summary>
    /// Zero-based index into RefDensitySettingInputValues for the next densitometer reading.
    /// GetDensities advances it, SetCursorPosition moves it, and SetValues receives it by
    /// reference.
    /// </summary>
    int row = 0;
    private void InputDensities_InputFinished(object? sender, CloseEventArgs action)
    {
        if (_densitometerInput != null)
        {
            // Passes row by reference so the densitometer window and this class keep one shared
            // position.
            _densitometerInput.SetValues(RefDensitySettingInputValues, ProcessType, ref row);
        }
    }
    /// <summary>
    /// Attaches the recalculation handler to every reference, correction and adjustment row. Call
    /// it after the lists are assigned, because the handlers stay with the list instances present
    /// at that moment.
    /// </summary>
    private void SetEvents()
    {
        foreach (DensitySettingValue refValue in RefDensitySettingInputValues)
        {
            refValue.PropertyChanged += PaperInputValue_PropertyChanged;
        }

        foreach (DensitySettingValue refValue in CorrectionValues)
        {
            refValue.PropertyChanged += PaperInputValue_PropertyChanged;
        }
        foreach (DensitySettingValue refValue in AdjustmentValues)
        {
            refValue.PropertyChanged += PaperInputValue_PropertyChanged;
        }
    }
    private void InputViewData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        CalcResultsAim();
    }
    /// <summary>
    /// Writes incoming readings into the reference row at row: header c fills red, m fills green
    /// and y fills blue. Any other header is ignored.
    /// </summary>
    public void GetDensities(List<DensitometerInput.DensData> densityvalues)
    {
        foreach (DensitometerInput.DensData dens in densityvalues)
        {
            string? value = dens.Data;

            switch (dens.Header)
            {
                case "c":
                    RefDensitySettingInputValues[row].RDensity = value;
                    break;
                case "m":
                    RefDensitySettingInputValues[row].GDensity = value;
                    break;
                case "y":
                    RefDensitySettingInputValues[row].BDensity = value;
                    // The y reading completes a step, so row advances and wraps. With three rows
                    // and row at 2, it goes back to 0.
                    if (row < RefDensitySettingInputValues.Count - 1) { row++; } else { row = 0; };
                    break;
            }
        }
    }
    /// <summary>
    /// Loads the strip through the private overload first, which replaces every list, and only then
    /// lays the aim's stored reference readings, adjustment, offsets and results over those fresh
    /// lists.
    /// </summary>
    public async Task GetData(Guid siteId, Guid aimId, bool copyAim)
    {
        SiteId = siteId;
        _aimDetails = await _data.GetAimAsync(aimId);
        
        if (_aimDetails != null)
        {
            await GetData(_aimDetails, copyAim);
            
            if (_aimDetails.RefStripSourceID != null)
            {
                DensityReading[] refStripValues = await _data.GetReferenceStripResultAsync(_aimDetails.RefStripSourceID.Value);
                RefDensitySettingInputValues.SetDensityValues(refStripValues);
                SelectedReferenceId = _aimDetails.RefStripSourceID;
            }

            if (_aimDetails.AdjustmentId != null)
            {
                AdjustmentValues.Combine(await _data.AdjustmentValues(_aimDetails.AdjustmentId.Value));
            }

            if (_aimDetails.RefOffsetSourceID != null)
            {
                // Set before the offsets are loaded; while LoadedData is false the setter only
                // records the flag.
                UseCorFactors = true;
                DensityReading[] refOffsetValues = await _data.GetReferenceOffsetResultAsync(_aimDetails.RefOffsetSourceID.Value);
                CorrectionValues.SetDensityValues(refOffsetValues);
            }
            else
            {
                UseCorFactors = false;
            }

            DensityReading[] aimResultsValues = _data.GetAimResult(aimId);
            AimValues.Combine(aimResultsValues);
            // The stored results are added to the snapshot that the strip load just rebuilt from
            // the strip's defaults.
            AimValuesOriginal.Combine(aimResultsValues);

            // A copy keeps every value but renames the aim, turning Gloss into Gloss Copy. The Aim
            // setter then re-checks Save.
            if (copyAim)
            {
                _aimDetails.Aim += " Copy";
                Aim = _aimDetails.Aim;
            }
        }
    }
    private async Task GetData(DataValues.Interfaces.AimDetails aimDetails, bool isCopy)
    {
        await GetData(SiteId, aimDetails.ControlstripId, aimDetails.ControlStripVariantID,
            aimDetails.AdjustmentId);

        // When editing rather than copying, the aim's own code and variant pair is removed from
        // CodesUsed, so the aim's current code is not counted as taken by another aim.
        if (!isCopy && CodesUsed != null)
        {
            DataValues.Interfaces.CodeVariant? currentCode = CodesUsed.FirstOrDefault(p => p.Code == aimDetails.Code && p.Variant == aimDetails.ControlStripVariantID);
            if (currentCode != default(DataValues.Interfaces.CodeVariant))
            {
                _ = CodesUsed.Remove(currentCode!);
            }
        }
        Aim = aimDetails.Aim;
        CsCode = aimDetails.Code;
        ProcessType = aimDetails.NPR;
    }

    /// <summary>
    /// Prepares everything for one control strip. The reference, correction, adjustment and
    /// calculation rows each come from their own ControlValuesAsync call, and the aim rows come
    /// from the strip's control results.
    /// </summary>
    public async Task GetData(Guid siteId, Guid csId, Guid? variantId, Guid? adjustId)
    {
        SiteId = siteId;
        ControlStripId = csId;
        VariantId = variantId;
        // With a null source this always takes the branch that loads blank reference rows for the
        // strip.
        _ = await AddReferenceValues(null);

        CorrectionValues = await _data.ControlValuesAsync(ControlStripId);
        AdjustmentValues = await _data.ControlValuesAsync(ControlStripId);
        AimCalcValues = await _data.ControlValuesAsync(ControlStripId);
        IList<DensitySettingValue> aimValues = _data.ControlResultsValues(ControlStripId);
        AimValues = aimValues;
        AimValuesOriginal = [];
        // Copies only the step and numeric densities of each aim row into the snapshot.
        foreach (var val in aimValues)
        {
            DensityReading reading = new()
            {
                Step = val.Step,
                BDensityValue = val.BDensityValue,
                GDensityValue = val.GDensityValue,
                RDensityValue = val.RDensityValue,
                DDensityValue = val.DDensityValue
            };
            AimValuesOriginal.Add(reading);
        }

        ControlFormula = await _data.ControlCalcsAsync(ControlStripId);
        (string Name, string ProcessType)? csResult = await _data.ControlStripNameAsync(csId);
        if (csResult != null)
        {
            CSName = csResult.Value.Name;
            ProcessType = csResult.Value.ProcessType;
        }
        CsVariants = await _data.GetVariantsAsync(csId);
        // An id missing from CsVariants gives the default pair, so SelectedVariantId becomes
        // Guid.Empty and the name null. Without an id, only the name of the first variant is shown
        // and the selection is left as it was.
        if (variantId != null)
        {
            KeyValuePair<Guid, string> keyPair = CsVariants.FirstOrDefault(p => p.Key == variantId.Value);
            SelectedVariantId = keyPair.Key;
            VariantName = keyPair.Value;
        }
        else
        {
            VariantName = CsVariants.FirstOrDefault().Value;
        }


        CodesUsed = await _data.GetCodesUsed(csId);
        Dictionary<Guid, string> adjusts = await _data.AdjustmentNamesAsync(csId);
        // The blank Guid.Empty entry is the choice OnSelectedAdjust treats as a new adjustment.
        adjusts.Add(Guid.Empty, "");
        AdjustNames = adjusts;
        if (adjustId != null)
        {
            UseAdjFactors = true;
            Guid id = adjustId.Value;
            // A key not in AdjustNames yields a default pair, not null, so SelectedAdjust still
            // holds a value.
            SelectedAdjust = AdjustNames.FirstOrDefault(p => p.Key == id);
        }
        else
        {
            SelectedAdjust = null;
            UseAdjFactors = false;
        }

        References = await _data.GetReferencesAsync(csId);
        if (_aimDetails != null)
        {
            _aimDetails.ControlstripId = csId;
        }

        // Last step, so the handlers attach to the lists loaded above.
        SetEvents();
    }

    private async Task<Guid?> AddReferenceValues(Guid? refSourceId)
    {
        // With a source id and existing rows, readings are written into the current rows so their
        // change handlers stay attached. Otherwise the rows are replaced with the strip's blank
        // control values.
        if (refSourceId != null && RefDensitySettingInputValues.Any())
        {
            DensityReading[] values = await _data.GetReferenceStripResultAsync(refSourceId.Value);
            RefDensitySettingInputValues.SetDensityValues(values);
        }
        else
        {
            RefDensitySettingInputValues = await _data.ControlValuesAsync(ControlStripId);
        }

        return refSourceId;
    }

    public required System.Windows.Threading.Dispatcher AimDispatcher { get; set; }
    private Guid ControlStripId { get; set; }

    private static Guid? VariantId { get; set; }
    private void PaperInputValue_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (LoadedData)
        {
            CalcResult();
            CalcAim();
        }
    }
    /// <summary>
    /// Shared entry point for recalculation from commands and toggles. It runs the same two steps
    /// as the change handler above, in the same order.
    /// </summary>
    private void CalcResultsAim()
    {
        if (LoadedData)
        {
            CalcResult();
            CalcAim();
        }
    }
    /// <summary>
    /// For each reference step, finds the matching correction and adjustment rows when those are
    /// enabled, and writes their sum into the calculation row with the same step. Steps with no
    /// calculation row are skipped.
    /// </summary>
    private void CalcResult()
    {
        if (AimCalcValues == null)
        {
            return;
        }

        foreach (DensitySettingValue paperValue in RefDensitySettingInputValues)
        {
            DensitySettingValue? correction = null;
            if (UseCorFactors)
            {
                correction = CorrectionValues.FirstOrDefault(p => p.Step == paperValue.Step);
            }
            DensitySettingValue? adjFactor = null;
            if (UseAdjFactors)
            {
                adjFactor = AdjustmentValues.FirstOrDefault(p => p.Step == paperValue.Step);
            }

            DensitySettingValue? densitySettingValue = AimCalcValues.FirstOrDefault(p => p.Step == paperValue.Step);
            if (densitySettingValue != null)
            {
                AddIfNotNull(densitySettingValue, paperValue, correction, adjFactor);
            }
        }
    }
    private void CalcAim()
    {
        // Applies the strip's formulas to the summed rows and writes the readings into the
        // existing AimValues rows, so views bound to them update.
        IList<DensityReading> aimResult = CalcResults.GetResults(ControlFormula, AimCalcValues);
        AimValues.SetDensityValues(aimResult);
        // Invoke runs synchronously on the window's dispatcher, so Save's enabled state refreshes
        // on the UI thread after every recalculation.
        AimDispatcher.Invoke(new Action(() =>
        {
            SaveCommand.NotifyCanExecuteChanged();
        }));
    }

    /// <summary>
    /// Returns null when the base value is null, and the base alone when the addend is null. For
    /// example 0.80 and null give 0.80, and 0.80 and 0.05 give 0.85.
    /// </summary>
    private static decimal? AddIfNotNull(decimal? val1, decimal? val2)
    {
        if (val1 == null)
        {
            return null;
        }

        return val2 == null ? val1!.Value : val1!.Value + val2!.Value;
    }


    /// <summary>
    /// Picks one of four cases by which factor rows exist. A reference blue of 1.20 with correction
    /// 0.05 and adjustment -0.02 gives 1.23. With neither factor, the density text is copied
    /// unchanged.
    /// </summary>
    private static void AddIfNotNull(DensitySettingValue aimCalc, DensitySettingValue densitySettingValue,
        DensitySettingValue? correction, DensitySettingValue? adjFactor)
    {
        if (correction != null && adjFactor != null)
        {
            aimCalc.BDensityValue = AddValIfNotNull(densitySettingValue.BDensityValue, correction.BDensityValue,
                adjFactor.BDensityValue);
            aimCalc.GDensityValue = AddValIfNotNull(densitySettingValue.GDensityValue, correction.GDensityValue,
                adjFactor.GDensityValue);
            aimCalc.RDensityValue = AddValIfNotNull(densitySettingValue.RDensityValue, correction.RDensityValue,
                adjFactor.RDensityValue);
            aimCalc.DDensityValue = AddValIfNotNull(densitySettingValue.DDensityValue, correction.DDensityValue,
                adjFactor.DDensityValue);
        }
        else if (correction != null)
        {
            aimCalc.BDensityValue = AddIfNotNull(densitySettingValue.BDensityValue, correction.BDensityValue);
            aimCalc.GDensityValue = AddIfNotNull(densitySettingValue.GDensityValue, correction.GDensityValue);
            aimCalc.RDensityValue = AddIfNotNull(densitySettingValue.RDensityValue, correction.RDensityValue);
            aimCalc.DDensityValue = AddIfNotNull(densitySettingValue.DDensityValue, correction.DDensityValue);
        }
        else if (adjFactor != null)
        {
            aimCalc.BDensityValue = AddIfNotNull(densitySettingValue.BDensityValue, adjFactor.BDensityValue);
            aimCalc.GDensityValue = AddIfNotNull(densitySettingValue.GDensityValue, adjFactor.GDensityValue);
            aimCalc.RDensityValue = AddIfNotNull(densitySettingValue.RDensityValue, adjFactor.RDensityValue);
            aimCalc.DDensityValue = AddIfNotNull(densitySettingValue.DDensityValue, adjFactor.DDensityValue);
        }
        else
        {
            aimCalc.BDensity = densitySettingValue.BDensity;
            aimCalc.GDensity = densitySettingValue.GDensity;
            aimCalc.RDensity = densitySettingValue.RDensity;
            aimCalc.DDensity = densitySettingValue.DDensity;
        }
    }

    /// <summary>
    /// Like the two-value form with two optional addends: a null base gives null, and each null
    /// addend is skipped. For example 1.00, null and 0.10 give 1.10.
    /// </summary>
    private static decimal? AddValIfNotNull(decimal? val1, decimal? val2, decimal? val3)
    {
        if (val1 == null)
        {
            return null;
        }

        if (val2 != null && val3 != null)
        {
            return val1!.Value + val2!.Value + val3!.Value;
        }

        if (val2 != null)
        {
            return val1!.Value + val2!.Value;
        }

        return val3 != null ? val1!.Value + val3!.Value : val1;
    }

    public void DensOpenOrClose(bool open)
    {
        if(_densitometerInput == null) { return; }

        // Closing the densitometer also clears its values; opening opens the port, sends the
        // reference rows and current row, then shows the window.
        if (!open)
        {
            _densitometerInput.CloseDense();
            _densitometerInput.ClearValues();
            return;
        }
        _densitometerInput.OpenPort = true;
        _densitometerInput.SetValues(RefDensitySettingInputValues, ProcessType, ref row);
        _densitometerInput.Show();

    }

    private ValueTuple<int, int> _cursorPosition;

    public void SetCursorPosition(ValueTuple<int, int> cursorEventArgs)
    {
        // An unchanged position is ignored. The position is stored before the row check, so moving
        // onto a row below 1 still records it.
        if(Equals(cursorEventArgs, _cursorPosition)) { return; }
        _cursorPosition = cursorEventArgs;
        if (cursorEventArgs.Item1 < 1) { return; }
        // The cursor row is one-based here and the reference list zero-based. Cursor row 3 selects
        // index 2. A first item below 1 leaves row unchanged, as in InputViewData.
        int currentRow = _cursorPosition.Item1 - 1;
        row = currentRow;
        PhotoLabQc.Input.StatusHelper.SetHighlight(_densitometerInput, RefDensitySettingInputValues, row);
    }

    private async Task GetAdjustmentValues(Guid? adjustId)
    {
        // With no id, the existing adjustment rows are cleared in place rather than replaced, so
        // their subscriptions remain.
        if (adjustId == null)
        {
            foreach (var value in AdjustmentValues)
            {
                value.Clear();
            }
            return;
        }

        IList<DensitySettingValue> adjustments = await _data.AdjustmentValues(adjustId.Value);
        // Stored adjustment values are copied into the existing rows, not assigned as a new list.
        CalcResults.SetDensityValues(adjustments, AdjustmentValues);
    }
    /// <summary>
    /// Fetches a fresh set of control values for the current strip.
    /// </summary>
    private async Task<IList<DensitySettingValue>> GetDensitySettingValues()
    {
        return await _data.ControlValuesAsync(ControlStripId);
    }
}
