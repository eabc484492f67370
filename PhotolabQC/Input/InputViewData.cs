/*
 * Backs a WPF form for entering one control-strip density result for a piece of processing
 * equipment. The result is either new, through GetEquipmentDataAsync, or loaded from a stored
 * result, through GetResultsData. Loading fills the strip's input, calc and result lists, plus its
 * formula, limits and aim values, from the IData service resolved through ServiceHelper. A change
 * to any subscribed input item recomputes calc values, results and limit status through
 * CalcResults and StatusHelper, and re-queries SaveCommand. SaveCommand and DeleteCommand store or
 * remove the result through IData and report the outcome to the host by raising InputFinished with
 * a CloseAction.
 */
using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Calculation;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.DependencyInjection;
using PhotoLabQc.Densitometer;
using PhotoLabQc.MultiInput;
using PhotoLabQc.ViewData;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;


namespace PhotoLabQc.Input
{
    public partial class InputViewData : ObservableObject
    {
        /// <summary>
        /// May stay null; every member that calls it checks for null first, but OnInput passes it
        /// to InputDensities as it is.
        /// </summary>
        public Densitometer.Densitometer? _densitometerInput;
        /// <summary>
        /// Static, so one cursor is shared by every instance. OnInput resets it to 0,
        /// SetCursorPosition sets it from a 1-based row, and the densitometer's SetValues receives
        /// it by ref and may move it.
        /// </summary>
        public static int row;
        /// <summary>
        /// Holds the last value computed by AllSet, which is returned unchanged when the input list
        /// is null.
        /// </summary>
        private bool _allSet;
        /// <summary>
        /// The generated EquipmentId property re-queries SaveCommand's CanExecute on every change,
        /// as do the other fields marked NotifyCanExecuteChangedFor.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private Guid _equipmentId;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private EquipmentDetails? _equipmentDetails;
        public string LabName { get; set; } = String.Empty;
        /// <summary>
        /// Both commands depend on this value: DeleteCommand is enabled only while it has a value,
        /// and SaveCommand passes it to SaveHistoryResult.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyCanExecuteChangedFor(nameof(DeleteCommand))]
        private Guid? _resultId;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private Guid _controlStripId;
        [ObservableProperty]
        private string _processType = string.Empty;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private bool _showChart;
        /// <summary>
        /// The three dependent properties read this value, so they are re-raised with it. Users do
        /// not set it directly; SetProcessedDateTime rebuilds it from SelectedDateTime,
        /// SelectedTime and DateOnly.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyPropertyChangedFor(nameof(ProcessedDateTimeString))]
        [NotifyPropertyChangedFor(nameof(DateTimeOffset))]
        [NotifyPropertyChangedFor(nameof(SaveDateTime))]
        private DateTime _processedDateTime = DateTime.Now;
        [ObservableProperty]
        private Brush _dateTimeBrush = Brushes.Black;
        /// <summary>
        /// When true, the time part is dropped: SaveDateTime keeps only the date, the display
        /// formats switch to "d", and AllowTime turns false.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyPropertyChangedFor(nameof(DateFormat))]
        [NotifyPropertyChangedFor(nameof(AllowTime))]
        private bool _dateOnly;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private DateTime _selectedDateTime = DateTime.Today;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private TimeOnly _selectedTime = new(DateTime.Now.Hour, DateTime.Now.Minute);
        /// <summary>
        /// Refilled by LoadAims whenever ControlStripId changes.
        /// </summary>
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private Dictionary<Guid, AimItem> _aims = [];
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private Guid? _selectedAimId;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private string? _adjustName;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(LastDate))]
        private DateTime? _lastProcessedDateTime;
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private IList<DensitySettingValue> _densitySettingResultValues = [];

        private string _lastDate = String.Empty;
        /// <summary>
        /// Formulas read by CalcResult to turn input readings into calc values.
        /// </summary>
        private IList<ControlResult> ControlFormula = [];
        /// <summary>
        /// Aim densities for the selected aim, built by GetAims. They are compared with the calc
        /// values to produce the result values.
        /// </summary>
        private IList<DensitySettingValue> DensitySettingAimValues { get; set; } = [];
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private IList<DensitySettingValue> _densitySettingCalcValues = [];
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        [NotifyPropertyChangedFor(nameof(AllSet))]
        private IList<DensitySettingValue> _densitySettingInputValues = [];
        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(SaveCommand))]
        private string? _comment;
        private IList<LimitData> Limits { get; set; } = [];
        private string _processVariant = string.Empty;
        /// <summary>
        /// True while a load is running, so that OnSelectedAimIdChanged does not reload aims or
        /// recompute results halfway through the load.
        /// </summary>
        private bool isLoading = false;
        public RelayCommand InputDensitiesCommand { get; set; }

        /// <summary>
        /// Raised with a CloseAction so the host can close the form, move on to the next entry,
        /// show a chart or react to a deletion.
        /// </summary>
        public event InputFinishedDel? InputFinished;

        public InputViewData()
        {
            // The Save parameter is a string action ("calc", "cancel", "close", "next" or "chart")
            // that both CanSave and OnSave branch on.
            SaveCommand = new RelayCommand<object>(OnSave, CanSave);
            DeleteCommand = new AsyncRelayCommand(OnDeleteAsync, CanDelete);
            InputDensitiesCommand = new RelayCommand(OnInput, CanInput);
        }

        private bool CanDelete()
        {
            return ResultId.HasValue;
        }

        private async Task OnDeleteAsync()
        {
            if (!ResultId.HasValue)
            {
                return;
            }
            // The default button is No, so pressing Enter does not delete.
            MessageBoxResult button = MessageBox.Show($"Delete this result {ProcessedDateTime}?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
            if (button != MessageBoxResult.Yes)
            {
                return;
            }
            var data = ServiceHelper.Services.GetService<IData>();
            // If the data service cannot be resolved, nothing is deleted and InputFinished is not
            // raised.
            if (data != null)
            {
                await data.DeleteResult(ResultId.Value);
                OnInputFinished(CloseAction.Delete);
            }
        }

        private InputDensities? inputDensities { get; set; }

        private bool CanInput()
        {
            return true;
        }

        private void OnInput()
        {
            // The existing window is reused while it is still loaded; a new one is built, and
            // subscribed to, only when none exists or the previous one is no longer loaded.
            if (inputDensities == null || !inputDensities.IsLoaded)
            {
                inputDensities = new InputDensities(_densitometerInput, DensitySettingInputValues, ControlStripId, ProcessType);
                inputDensities.InputFinished += InputDensities_InputFinished;
            }
            row = 0;
            inputDensities.Show();
        }        

        private void InputDensities_InputFinished(object? sender, CloseEventArgs action)
        {
            if (_densitometerInput != null) {
                // When the entry window finishes, the current input values are pushed to the
                // densitometer, starting at the shared row cursor.
                _densitometerInput.SetValues(DensitySettingInputValues, ProcessType, ref row);
            }
            
        }

        /// <summary>
        /// Tells if all inputs (except comment) are set
        /// </summary>
        private bool AllSet
        {
            get
            {
                if (DensitySettingInputValues != null)
                {
                    // True only when every input item reports AllSet. An empty list also gives
                    // true.
                    _allSet = DensitySettingInputValues.All(p => p.AllSet);
                }
                return _allSet;
            }
        }

        public IRelayCommand SaveCommand { get; set; }
        public IRelayCommand DeleteCommand { get; set; }

        private bool CanSave(object? arg)
        {
            if (arg is null)
            {
                return false;
            }
            // This cast throws for a non-string parameter, so the bindings must pass strings.
            string action = (string)arg;
            // Calc and cancel stay enabled whatever the data is; every other action also needs
            // result rows and a complete set of inputs.
            if (action == "calc" || action == "cancel")
            {
                return true;
            }
            CheckSave();
            return CheckSave();
        }

        private bool CheckSave()
        {
            // Result rows exist only after a control strip has been loaded, so Save stays disabled
            // before then.
            if (!DensitySettingResultValues.Any())
            {
                return false;
            }
            return DensitySettingInputValues.All(p => p.AllSet);
        }

        private void OnSave(object? obj)
        {
            if (obj == null)
            {
                return;
            }
            // Cancel raises InputFinished without storing anything and without checking the aim.
            if ((string)obj == "cancel")
            {
                OnInputFinished(CloseAction.Cancel);
                return;
            }
            if (!SelectedAimId.HasValue)
            {
                MessageBox.Show("Invalid Aim id");
                return;
            }
            var data = ServiceHelper.Services.GetService<IData>();
            // The save always runs before any close, next or chart action, and a failed save
            // leaves the form open. Any other parameter, such as "calc", reaches this save,
            // matches none of the branches below, and leaves the form open without raising
            // InputFinished.
            if (!data.SaveHistoryResult(ResultId, SelectedAimId.Value, EquipmentId, SaveDateTime, DateTime.Now, Comment, GetDensityReadings(DensitySettingInputValues), GetDensityReadings(DensitySettingCalcValues), GetDensityReadings(DensitySettingResultValues)))
            {
                return;
            }
            if ((string)obj == "close")
            {
                // A close with ShowChart set is reported as Chart, so the host opens the chart
                // instead of only closing.
                if (ShowChart)
                {
                    OnInputFinished(CloseAction.Chart);
                    return;
                }
                OnInputFinished(CloseAction.Close);
                return;
            }
            if ((string)obj == "next")
            {
                // InputFinished is raised before the reset below, so handlers still see this
                // entry's ResultId and EquipmentId.
                OnInputFinished(CloseAction.Next);
                LastProcessedDateTime = ProcessedDateTime;
                // Setting SelectedDateTime runs SetProcessedDateTime, which moves
                // ProcessedDateTime to today's date combined with the current SelectedTime.
                SelectedDateTime = DateTime.Now;
                foreach (DensitySettingValue item in DensitySettingInputValues)
                {
                    // Clearing the readings fires each item's PropertyChanged, which recomputes
                    // results and disables Save until all inputs are entered again.
                    item.BDensityValue = null;
                    item.GDensityValue = null;
                    item.RDensityValue = null;
                    item.DDensityValue = null;
                }
                Comment = null;
                return;
            }
            if ((string)obj == "chart")
            {
                OnInputFinished(CloseAction.Chart);
                return;
            }
        }

        private void LoadAims()
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data != null)
            {
                // Aims are keyed by id for the chosen control strip; this runs from
                // OnControlStripIdChanged.
                Aims = data.GetAims(ControlStripId);
            }
        }
        private static List<DensitometerInput.DensData> ReverseDensities(List<DensitometerInput.DensData> densDatas)
        {
            if (densDatas.Count < 2)
            {
                return densDatas;
            }
            var header = densDatas.Last().Header;
            return densDatas;
        }

        public async Task GetResultsData(Guid resultId)
        {
            // isLoading is reset in finally, so it is cleared even when a step throws.
            isLoading = true;
            try
            {
                var data = ServiceHelper.Services.GetService<IData>();
                // This step sets ResultId, EquipmentDetails, EquipmentId, ProcessType and
                // ControlStripId, and it fails when the result has no control strip.
                if (!await GetEquipmentDataFromResult(data, resultId))
                {
                    throw new Exception("Invalid Data");
                }
                // The order matters: the strip lists must exist before SetEditValues and
                // SetCalcValues copy stored values into them, and the aim must be set first so the
                // aim values are in place.
                await SetValuesFromResultIdAsync(resultId);
                await SetAimValues(resultId);
                await SetResultValues(resultId);
                await SetEditValues(resultId);
                await SetCalcValues(resultId);
                // Handlers are attached only after the stored values have been applied, so loading
                // them does not start a recalculation.
                foreach (var item in DensitySettingInputValues)
                {
                    item.PropertyChanged += InputViewData_PropertyChanged;
                }
                // Setting ResultId here again re-queries Delete and Save now that all values are
                // present.
                ResultId = resultId;
            }
            finally
            {
                isLoading = false;
            }
        }

        public async Task GetEquipmentDataAsync(EquipmentDetails equipmentDetails, bool getDefaultAim = true)
        {
            isLoading = true;
            // A new entry starts at the current time; the user can adjust it through the selected
            // date and time.
            ProcessedDateTime = DateTime.Now;
            EquipmentId = equipmentDetails.Id;
            var data = ServiceHelper.Services.GetService<IData>();

            EquipmentDetails = equipmentDetails;
            ProcessType = EquipmentDetails.Type;
            // An empty control strip id leaves the previous ControlStripId in place, so the aim
            // list is not reloaded.
            if (EquipmentDetails.ControlstripId != Guid.Empty)
            {
                ControlStripId = EquipmentDetails.ControlstripId;
            }

            // With getDefaultAim false, the caller must have set SelectedAimId beforehand;
            // otherwise the check below shows "No aim selected" and stops.
            if (getDefaultAim)
            {
                // An aim id of Guid.Empty is treated as having no aim, so any SelectedAimId
                // already set is kept.
                if (EquipmentDetails.AimId != null && EquipmentDetails.AimId != Guid.Empty)
                {
                    SelectedAimId = EquipmentDetails.AimId.Value;
                }
                if (!SelectedAimId.HasValue)
                {
                    MessageBox.Show("No aim selected");
                    isLoading = false;
                    return;
                }
                AdjustName = await data.AdjustNameFromAimAsync(SelectedAimId.Value);
            }
            if (!SelectedAimId.HasValue)
            {
                MessageBox.Show("No aim selected");
                isLoading = false;
                return;
            }
            // SelectedAimId was set while isLoading was true, so its change handler skipped
            // recalculation; GetData loads the aim values here instead.
            await GetData(ControlStripId, SelectedAimId.Value);
            isLoading = false;
        }

        private async Task<bool> GetEquipmentDataFromResult(IData data, Guid resultId)
        {
            // Setting ResultId at the start enables Delete at once, even if loading fails later.
            ResultId = resultId;


            var equipmentDetails = await data.GetEquipmentDetailsFromResultAsync(resultId);
            if (equipmentDetails == null) { return false; }

            EquipmentDetails = equipmentDetails;
            EquipmentId = EquipmentDetails.Id;
            ProcessType = EquipmentDetails.Type;
            if (EquipmentDetails.ControlstripId != Guid.Empty)
            {
                ControlStripId = EquipmentDetails.ControlstripId;
                return true;
            }
            // Returns true only when the equipment has a control strip; GetResultsData turns false
            // into an "Invalid Data" exception.
            return false;
        }

        private async Task SetValuesFromResultIdAsync(Guid resultId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            (Guid controlStripId, string processType, DateTime lastResult) = await data.ControlStripIdFromResultAsync(resultId);
            if (controlStripId == Guid.Empty)
            {
                throw new Exception("Invalid Data");
            }
            // Loads the same strip definitions as GetData, but with the strip id taken from the
            // stored result rather than from the equipment.
            Limits = data.GetLimits(controlStripId);
            ProcessType = processType;
            ControlFormula = await data.ControlCalcsAsync(controlStripId);
            DensitySettingInputValues = await data.ControlValuesAsync(controlStripId);
            DensitySettingCalcValues = data.ControlResultsValues(controlStripId);
            // Result values get their own list, so SetCalcValues keeps the stored calculations and
            // results apart.
            DensitySettingResultValues = data.ControlResultsValues(controlStripId);
            var dt = lastResult;
            // Sets the date and time selectors from the stored result's date; SetResultValues then
            // sets ProcessedDateTime directly.
            SetDateTime(dt);
        }

        private async Task SetAimValues(Guid resultId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            Guid? aimId = await data.AimAdjustFromResultAsync(resultId);
            if (!aimId.HasValue)
            {
                throw new Exception("Invalid Data");
            }
            SelectedAimId = aimId;
            if (!SelectedAimId.HasValue)
            {
                MessageBox.Show("No aim selected");
                isLoading = false;
                return;
            }
            // Aim values come from the aim stored with the result, not from the equipment's
            // default aim.
            DensitySettingAimValues = GetAims(aimId.Value);
        }

        private async Task SetResultValues(Guid resultId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            ResultData? resultData = await data.GetResultData(resultId);
            if (resultData == null)
            {
                throw new Exception("Invalid Data");
            }
            EquipmentId = resultData.Value.EquipmentId;
            ProcessedDateTime = resultData.Value.ProcessedDateTime;
            // A stored time of exactly midnight marks a date-only result, for example 2 March
            // 00:00.
            DateOnly = ProcessedDateTime.TimeOfDay == TimeSpan.Zero;
            // The private setter also raises EnteredDateTimeString.
            EnteredDateTime = resultData.Value.SavedDateTime;
            LabName = resultData.Value.LabName;
        }

        private async Task SetEditValues(Guid resultId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            (IList<DensitySettingValue>? densitySettingValues, string? comment) = await data.EditInputValues(resultId);
            Comment = comment;
            // The stored readings must match the strip's inputs row for row; a different count
            // throws rather than applying the readings to the wrong steps.
            if (densitySettingValues.Count != DensitySettingInputValues.Count)
            {
                throw new Exception("Invalid Data");
            }
            CalcResults.SetDensityValues(densitySettingValues, DensitySettingInputValues);
        }
        private async Task SetCalcValues(Guid resultId)
        {
            
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            IList<DensitySettingValue> calcs = await data.EditCalcValuesAsync(resultId);
            // Stored calcs and results are applied as saved, not recomputed, so an edited result
            // first shows what was stored.
            CalcResults.SetDensityValues(calcs, DensitySettingCalcValues);
            IList<DensitySettingValue> results = data.EditCalcResultValues(resultId);
            CalcResults.SetDensityValues(results, DensitySettingResultValues);
            // Limit status is set again because the stored results do not come with a status.
            StatusHelper.SetLimitStatus(DensitySettingResultValues, Limits);
        }

        public void SetCursorPosition(int row)
        {
            // Rows below 1 are ignored. The incoming row is 1-based and is stored 0-based, so row
            // 3 becomes index 2.
            if (row < 1) 
            { return; }
            InputViewData.row = row - 1;
            StatusHelper.SetHighlight(_densitometerInput, DensitySettingInputValues, InputViewData.row);
        }
         
        public System.Runtime.Serialization.DateTimeFormat DateFormat
        {
            get
            {
                if (DateOnly)
                {
                    // "d" is the short date pattern and "g" the short date with short time; the
                    // same pair is used in ProcessedDateTimeString.
                    return new DateTimeFormat("d");
                }
                return new DateTimeFormat("g");
            }
        }

        public string ProcessedDateTimeString
        {
            get
            {
                if (DateOnly)
                {
                    return ProcessedDateTime.ToString("d");
                }
                return ProcessedDateTime.ToString("g");
            }
        }

        public string DateTimeOffset
        {
            get
            {
                TimeSpan offset;
                if (DateOnly)
                {
                    // In date-only mode only whole calendar days count, so an entry dated earlier
                    // today gives zero and shows "Today".
                    offset = DateTime.Now.Date - ProcessedDateTime.Date;
                }
                else
                {
                    offset = DateTime.Now - ProcessedDateTime;
                }
                // As a side effect, this getter sets DateTimeBrush: red for the future, black for
                // whole days, blue for anything less than a day.
                if (offset.Ticks < 0L)
                {
                    DateTimeBrush = Brushes.Red;
                    return "This is in the future";
                }
                // Components are checked from largest to smallest. For example, 90 minutes ago
                // gives Days 0 and Hours 1, so it shows "one hour ago"; 2 days 5 hours gives "2
                // days ago".
                if (offset.Days > 0)
                {
                    DateTimeBrush = Brushes.Black;
                    if (offset.Days <= 1)
                    {
                        return $"one day ago";
                    }
                    return $"{offset.Days} days ago";
                }
                if (offset.Hours > 0)
                {
                    DateTimeBrush = Brushes.Blue;
                    if (offset.Hours <= 1)
                    {
                        return $"one hour ago";
                    }
                    return $"{offset.Hours} hours ago";
                }
                if (offset.Minutes > 0)
                {
                    DateTimeBrush = Brushes.Blue;
                    if (offset.Minutes <= 1)
                    {
                        return $"one minute ago";
                    }
                    return $"{offset.Minutes} minutes ago";
                }
                // Offsets under one minute, or a zero date-only offset, fall through to "Today".
                DateTimeBrush = Brushes.Blue;
                return $"Today";
            }
        }

        private DateTime? _enteredDateTime;
        public DateTime? EnteredDateTime
        {
            get
            { 
                return _enteredDateTime; 
            }
            private set
            {
                // SetProperty returns true only when the value actually changed, and only then is
                // the dependent string raised.
                if (SetProperty(ref _enteredDateTime, value))
                {
                    OnPropertyChanged(nameof(EnteredDateTimeString));
                }
            }
        }

        public string EnteredDateTimeString
        {
            get
            {
                if (!EnteredDateTime.HasValue)
                {
                    return String.Empty;
                }
                return $"Saved: {EnteredDateTime}";
            }
        }

        public DateTime SaveDateTime
        {
            get
            {
                if (DateOnly)
                {
                    // Date-only results are saved at midnight, which is how SetResultValues later
                    // recognises them as date-only.
                    return ProcessedDateTime.Date;
                }
                return ProcessedDateTime;
            }
        }

        public bool AllowTime { get { return !DateOnly; } }

        private void SetProcessedDateTime()
        {
            // Runs whenever DateOnly, SelectedDateTime or SelectedTime changes. For example, a
            // date of 5 May with 14:30 gives 5 May 14:30, or 5 May 00:00 when DateOnly is true.
            ProcessedDateTime = DateOnly ? SelectedDateTime.Date : SelectedDateTime.Date.Add(SelectedTime.ToTimeSpan());
        }

        private void SetDateTime(DateTime dateTime)
        {
            SelectedDateTime = dateTime.Date;
            // Only a DateTime with zero ticks (the default value) takes the date-only branch; any
            // other date takes the time from its hour and minute.
            if (dateTime.Ticks > 0)
            {
                // Times holds every minute of the day, so this match always succeeds, and seconds
                // are dropped: 14:37:52 selects 14:37.
                var time = Times.First(p => p.Hour == dateTime.Hour && p.Minute == dateTime.Minute);
                SelectedTime = time;
                DateOnly = false;
            }
            else
            {
                DateOnly = true;
            }
            // Both properties are raised again even if their values did not change, so the bound
            // controls refresh.
            OnPropertyChanged(nameof(SelectedTime));
            OnPropertyChanged(nameof(SelectedDateTime));
        }

        public IList<TimeOnly> Times
        {
            get
            {
                // Builds a new list of 1440 entries (24 × 60) on each read, from 00:00 to 23:59.
                List<TimeOnly> times = [];
                for (int h = 0; h < 24; h++)
                {
                    for (int m = 0; m < 60; m++)
                    {
                        times.Add(new(h, m));
                    }
                }
                return times;
            }
        }

        public string LastDate
        {
            get
            {
                if (!LastProcessedDateTime.HasValue)
                {
                    return "No previous results";
                }
                return "Last date: " + LastProcessedDateTime.Value.ToShortDateString();
            }
        }

        private async Task GetData(Guid controlStripId, Guid aimId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            ControlFormula = await data.ControlCalcsAsync(controlStripId);
            DensitySettingInputValues = await data.ControlValuesAsync(controlStripId);
            // Attaching each item here makes any reading change recompute the results; the items
            // are new instances from ControlValuesAsync.
            foreach (var item in DensitySettingInputValues)
            {
                item.PropertyChanged += InputViewData_PropertyChanged;
            }
            DensitySettingCalcValues = data.ControlResultsValues(controlStripId);
            Limits = data.GetLimits(controlStripId);
            DensitySettingAimValues = GetAims(aimId);
            // Result rows are a separate list from the calc rows, even though both come from
            // ControlResultsValues.
            DensitySettingResultValues = data.ControlResultsValues(controlStripId);
            // Feeds LastDate, which is shown as "Last date: …" or "No previous results".
            LastProcessedDateTime = await data.GetLastDateAsync(EquipmentId);
        }

        private void InputViewData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Recomputes, re-raises AllSet and re-queries SaveCommand through InputDispatcher.
            // When InputDispatcher is null, that requery is skipped.
            CalcResult();
            OnPropertyChanged(nameof(AllSet));
            InputDispatcher?.Invoke(() => SaveCommand.NotifyCanExecuteChanged());
        }

        public Dispatcher? InputDispatcher { get; set; }

        private static IList<DensitySettingValue> GetAims(Guid aimId)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            List<DensitySettingValue> densitySettingValues = [];
            var densityValues = data.GetAimResult(aimId);
            foreach (var item in densityValues)
            {
                // Copies each aim step into a new DensitySettingValue with the step and its R, G,
                // B and D densities.
                densitySettingValues.Add(new(item.Step, item.RDensityValue, item.GDensityValue, item.BDensityValue, item.DDensityValue));
            }
            return densitySettingValues;
        }

        partial void OnControlStripIdChanged(Guid value)
        {
            LoadAims();
        }

        private void CalcResult()
        {
            // Returns without any change until a strip has been loaded, because both lists start
            // out empty.
            if (!DensitySettingInputValues.Any())
            {
                return;
            }
            if (!DensitySettingCalcValues.Any())
            {
                return;
            }
            // Recalculation runs in three steps: the inputs and formulas give the calc values, the
            // calc values and aim values give the results, and the limits give each result's
            // status.
            CalcResults.SetDensityValues(CalcResults.GetResults(ControlFormula, DensitySettingInputValues), DensitySettingCalcValues);
            CalcResults.SetResultValues(CalcResults.GetResult(DensitySettingCalcValues, DensitySettingAimValues), DensitySettingResultValues);
            StatusHelper.SetLimitStatus(DensitySettingResultValues, Limits);
        }

        private static List<DataValues.Observables.DensityReading> GetDensityReadings(IList<DensitySettingValue> densitySettingValues)
        {
           return densitySettingValues.Select(p => p.DensityReading).ToList();
        }

        private void OnInputFinished(CloseAction action)
        {
            CloseEventArgs closeEvents = new CloseEventArgs
            {
                closeAction = action,
                EquipmentId = EquipmentId,
                LabName = LabName,
                ResultId = ResultId
            };
            // The event args carry the equipment, lab and result id, so the host can reopen or
            // chart the same data.
            InputFinished?.Invoke(this, closeEvents);
        }

        partial void OnDateOnlyChanged(bool value)
        {
            SetProcessedDateTime();
        }

        partial void OnSelectedDateTimeChanged(DateTime value)
        {
            SetProcessedDateTime();
        }

        partial void OnSelectedTimeChanged(TimeOnly value)
        {
            SetProcessedDateTime();
        }

        partial void OnSelectedAimIdChanged(Guid? value)
        {
            // During a load, the loader fetches the aim values itself after setting the aim.
            if (isLoading)
            {
                return;
            }
            if (value != null)
            {
                // Setting the aim to null keeps the previous aim values but still recomputes.
                DensitySettingAimValues = GetAims(value.Value);
            }
            CalcResult();
        }

        public void DensOpenOrClose(bool open)
        {
            if (_densitometerInput == null)
            {
                return;
            }
            // Closing shuts the port and clears both the stored values and the terminal text.
            // Opening pushes the current inputs at the shared row cursor before showing the
            // window.
            if (!open) 
            { 
                _densitometerInput.CloseDense();
                _densitometerInput.ClearValues();
                _densitometerInput.Terminal.ClearString();
            }
            else
            {
                _densitometerInput.OpenPort = true;
                _densitometerInput.SetValues(DensitySettingInputValues, ProcessType, ref row);
                _densitometerInput.Show();
            }
        }

        public void CloseInput()
        {
            if (inputDensities != null)
            {
                // The handler is detached before Close, so any InputFinished raised while the
                // window closes does not reach InputDensities_InputFinished.
                inputDensities.InputFinished -= InputDensities_InputFinished;
                inputDensities.Close();
            }
        }
    }
}
