/*
 * Backs a view for choosing, creating or editing an aim for a control strip, with actions for
 * deleting an aim and assigning one to a piece of equipment. Lists are loaded through IData.
 * Changing the selected strip reloads its name and variants, and changing the selected aim reloads
 * the labs that use it, which decides whether delete is allowed. The Next command either opens an
 * AimInput window for a new or edited aim, or assigns the chosen filtered aim to EquipmentId. In
 * both cases it ends by raising OnClose, which for the window happens through its finish event.
 * The caller sets DensitometerInput and EquipmentId before Next runs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Interfaces;
using Microsoft.Extensions.Logging;
using PhotoLabQc.Densitometer;
using PhotoLabQc.Main;
using PhotoLabQc.Properties;
using PhotoLabQc.ViewData;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace PhotoLabQc.Aims
{
    public partial class AimSelectViewData : ObservableObject
    {
        AimInput? _aimInput;
        /// <summary>
        /// May be null; it is handed to every AimInput window and closed when that window reports
        /// it has finished.
        /// </summary>
        public Densitometer.Densitometer? DensitometerInput;
        private ILogger<AimSelectViewData> _logger;
        private IData _data;

        /// <summary>
        /// Raised with true after an aim is assigned to equipment, or after an AimInput window
        /// finishes.
        /// </summary>
        public event CloseDel? OnClose;
        /// <summary>
        /// Once a strip is selected, GetAims fills this with that single strip instead of all of
        /// them.
        /// </summary>
        public ObservableCollection<KeyValuePair<Guid, string>> ControlStrips { get; set; } = new();
        /// <summary>
        /// Aims can be narrowed to the single source aim, while FilteredAims always holds every aim
        /// of the selected strip and is only filled when a strip is selected.
        /// </summary>
        public ObservableCollection<KeyValuePair<Guid, AimItem>> Aims { get; } = new();
        public ObservableCollection<KeyValuePair<Guid, AimItem>> FilteredAims { get; } = new();
        public ObservableCollection<KeyValuePair<Guid, string>> ControlStripVariants { get; set; } = new();
        /// <summary>
        /// Names of the labs using SelectedAimItem; any entry here blocks deletion.
        /// </summary>
        public ObservableCollection<string> UsagesList { get; set; } = new();
        /// <summary>
        /// The three mode flags are not kept exclusive here; CanNext checks Select, New, Edit in
        /// that order, while OnNext checks Edit, then New, then falls back to assignment.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(NextContent))]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        bool _newAimSelected = false;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(NextContent))]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        bool _editAimSelected = false;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(NextContent))]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        bool _selectAimSelected;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        Guid _selectedFilteredAimId;

        [ObservableProperty]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        AimItem? _selectedAimItem;

        [ObservableProperty]
        string _selectedControlstripName = string.Empty;

        /// <summary>
        /// When set to a non-empty id, GetAims narrows Aims to this aim and selects it.
        /// </summary>
        [ObservableProperty]
        private Guid? _selectedAimSourceId;

        [ObservableProperty]
        string? _selectedType;
        [ObservableProperty]
        string? _selectedVariant;
        [ObservableProperty]
        private bool _copySelected;

        /// <summary>
        /// A change runs OnSelectedControlStripIdChanged, which loads the strip's name and
        /// variants.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CSCodeEnabled))]
        [NotifyCanExecuteChangedFor(nameof(NextCommand))]
        private Guid _selectedControlStripId;

        [ObservableProperty]
        Visibility _selectVisibility = Visibility.Collapsed;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CSCodeEnabled))]
        private Guid? _selectedVariantId;
        [ObservableProperty]
        private string? _code;
        public delegate void CloseDel(object sender, bool close);
        public IAsyncRelayCommand NextCommand { get; set; }
        public IAsyncRelayCommand DeleteAimCommand { get; set; }

        public AimSelectViewData(ILogger<AimSelectViewData> logger, IData data)
        {
            _logger = logger;
            _data = data;
            // The attributes on the mode and selection fields re-query NextCommand, whereas
            // DeleteAimCommand is re-queried only in GetLabsUsingAim.
            NextCommand = new AsyncRelayCommand(OnNext, CanNext);
            DeleteAimCommand = new AsyncRelayCommand(OnDeleteAim, CanDeleteAim);
        }

        private bool CanDeleteAim()
        {
            if (SelectedAimItem == null)
                return false;

            // UsagesList is filled asynchronously, so this stays false until the usage load for
            // the selected aim has run and found no labs.
            return !UsagesList.Any();
        }

        private async Task OnDeleteAim()
        {
            if (SelectedAimItem == null)
                return;

            if (await _data.DeleteAimAsync(SelectedAimItem.Id))
            {
                MessageBox.Show("Aim deleted successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                // Only a successful delete reloads the lists; a failed one leaves them unchanged.
                GetAims();
            }
            else
            {
                MessageBox.Show("Failed to delete aim.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Each mode requires its own selection; with no mode flag set, Next is allowed. For
        /// example, NewAimSelected with SelectedControlStripId equal to Guid.Empty returns false.
        /// </summary>
        private bool CanNext()
        {
            if (SelectAimSelected)
            {
                if (SelectedFilteredAimId == Guid.Empty)
                    return false;
            }

            else if (NewAimSelected)
            {
                if (SelectedControlStripId == Guid.Empty)
                    return false;
            }
            else if (EditAimSelected)
            {
                if (SelectedAimItem == null)
                    return false;
            }

            return true;
        }

        private async Task OnNext()
        {
            if (EditAimSelected && SelectedAimItem != null)
            {
                Guid equipmentAimId = SelectedAimItem.Id;
                // Editing opens the existing aim by id and passes CopySelected so the window can
                // work on a copy.
                _aimInput = new AimInput(Settings.Default.SiteId, DensitometerInput, equipmentAimId, CopySelected);
                MainWindow.OpenWindowsList.Add(_aimInput);
                _aimInput.aimInputFinished += _aimInput_aimInputFinished;
                _aimInput.Show();
            }
            else if (NewAimSelected)
            {
                // The window only opens after the name passes the uniqueness check; Code is taken
                // as non-null here.
                if (await AssignNewAim(Code!, SelectedControlStripId, SelectedVariantId))
                {
                    _aimInput = new AimInput(Settings.Default.SiteId, DensitometerInput,
                        SelectedControlStripId, SelectedVariantId ?? null, Code!);
                    _aimInput.aimInputFinished += _aimInput_aimInputFinished;
                    _aimInput.Show();
                    MainWindow.OpenWindowsList.Add(_aimInput);
                }
            }

            else if (EquipmentId.HasValue && SelectedFilteredAimId != Guid.Empty)
            {
                await _data.AssignEquipmentAimId(EquipmentId.Value, SelectedFilteredAimId);

                OnOnClose(true);
            }

        }

        public async Task<bool> AssignNewAim(string aim, Guid controlstripId, Guid? SelectedVariantId)
        {
            // Uniqueness covers name, strip and variant together: if aim "A" exists for variant
            // V1, a new "A" for variant V2 returns true.
            var aimdetails = (await _data.GetAimsUsed(controlstripId)).FirstOrDefault(p => p.Aim == aim && p.ControlStripId == controlstripId && p.VariantId == SelectedVariantId);
            if (aimdetails == null)
            {
                return true;
            }
            else
            {
                MessageBox.Show($"Aim names need to be unique.{Environment.NewLine}An aim named {aim} is already defined {Environment.NewLine}Assign another aim name that is unique.", "Aim already defined", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        public Guid? EquipmentId { get; set; }
        /// <summary>
        /// True only when a strip is chosen and, if that strip has variants, one of them is also
        /// chosen.
        /// </summary>
        public bool CSCodeEnabled
        {
            get
            {
                if (SelectedControlStripId == Guid.Empty)
                    return false;

                if (ControlStripVariants.Any())
                {
                    if (SelectedVariantId == null)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
        public void GetAims()
        {
            Dictionary<Guid, string> results;
            try
            {
                results = _data.GetControlStrips();

            }
            catch (Exception e)
            {
                // If the strips cannot be read, the error is logged and every collection keeps its
                // earlier content.
                _logger.LogError(e, "Could not get control strips");
                MessageBox.Show($"Could not get aims");
                return;
            }
            ControlStrips.Clear();
            // With no strip selected, all strips and all aims are listed and FilteredAims is left
            // as it was.
            if (SelectedControlStripId == Guid.Empty)
            {
                foreach (var result in results)
                {
                    ControlStrips.Add(result);
                }
                Aims.Clear();
                var aimsResults = _data.GetAllAims();
                foreach (var item in aimsResults)
                {
                    Aims.Add(item);
                }
            }
            else
            {
                var aimsResults = _data.GetAims(SelectedControlStripId);

                // If the selected id is not among the strips, FirstOrDefault yields a default pair
                // with an empty key, and that pair is added.
                ControlStrips.Add(results.FirstOrDefault(p => p.Key == SelectedControlStripId));
                Aims.Clear();
                // Both the null check and the Guid.Empty check mean "no source aim".
                if (SelectedAimSourceId != null && SelectedAimSourceId != Guid.Empty)
                    Aims.Add(aimsResults.FirstOrDefault(p => p.Key == SelectedAimSourceId));
                else
                    foreach (var item in aimsResults)
                    {
                        Aims.Add(item);
                    }
                FilteredAims.Clear();
                foreach (var item in aimsResults)
                {
                    FilteredAims.Add(item);
                }

                // Without a source aim, nothing is preselected.
                if (SelectedAimSourceId == null || SelectedAimSourceId == Guid.Empty)
                    return;

                var equipmentAimId = Aims.FirstOrDefault(p => p.Key == SelectedAimSourceId);
                // Setting SelectedAimItem fires OnSelectedAimItemChanged, which reloads the labs
                // using the aim and so decides whether delete is allowed.
                // A source aim that is not among the strip's aims leaves a null item.
                SelectedAimItem = equipmentAimId.Value;
                SelectedType = equipmentAimId.Value?.Type;
                SelectedVariant = equipmentAimId.Value?.Variant;
            }

        }

        /// <summary>
        /// Replaces UsagesList with the labs returned for the aim, then re-queries the delete
        /// command, because CanDeleteAim reads that list.
        /// </summary>
        public async Task GetLabsUsingAim(Guid id)
        {
            UsagesList.Clear();
            foreach (var labName in await _data.GetLabsUsingAim(id))
            {
                UsagesList.Add(labName);
            }

            DeleteAimCommand.NotifyCanExecuteChanged();

        }

        /// <summary>
        /// A null selection leaves UsagesList holding the previous aim's labs.
        /// </summary>
        async partial void OnSelectedAimItemChanged(AimItem? value)
        {
            if(value != null)
            {
                Guid id = value.Id;
                await GetLabsUsingAim(id);
            }

        }

        /// <summary>
        /// Null or empty ids return at once, so the previous strip's name and variants stay loaded.
        /// </summary>
        public async Task GetControlStripDataAsync(Guid? selectedControlStripId)
        {
            if (selectedControlStripId == null)
                return;

            if (selectedControlStripId == Guid.Empty)
                return;
            var details = await _data.ControlStripNameAsync(selectedControlStripId.Value);
            if (details != null)
            {
                // The name only changes when the lookup returns details.
                SelectedControlstripName = details.Value.name;
            }

            var controlstripVariants = await _data.GetVariantsAsync(selectedControlStripId.Value);

            ControlStripVariants.Clear();
            foreach (var item in controlstripVariants)
            {
                ControlStripVariants.Add(item);
            }

            // Preselecting the first variant lets CSCodeEnabled turn true as soon as a strip with
            // variants is loaded.
            // A strip without variants clears the previous strip's variant.
            if (ControlStripVariants.Any())
            {
                SelectedVariantId = ControlStripVariants.First().Key;
            }
            else
                SelectedVariantId = null;
            // Raised after the asynchronous loads finish, so bound views, CSCodeEnabled and Next
            // can see the new variant state.
            OnPropertyChanged(nameof(SelectedControlStripId));
            OnPropertyChanged(nameof(SelectedControlstripName));
            OnPropertyChanged(nameof(SelectedVariantId));
            NextCommand.NotifyCanExecuteChanged();
        }
        /// <summary>
        /// Runs as async void, so callers that set SelectedControlStripId do not wait for the
        /// variants to load.
        /// </summary>
        async partial void OnSelectedControlStripIdChanged(Guid value)
        {
            await GetControlStripDataAsync(value);
        }

        /// <summary>
        /// Button caption follows the same Select, New, Edit priority as CanNext.
        /// </summary>
        public string NextContent
        {
            get
            {
                if (SelectAimSelected)
                    return "Select";
                if (NewAimSelected)
                    return "Next";
                if (EditAimSelected)
                    return "Edit";
                return "Next";
            }
        }

        /// <summary>
        /// Closes this view first, then closes the densitometer if one was given.
        /// </summary>
        private void _aimInput_aimInputFinished(object sender, CloseEventArgs action)
        {
            OnOnClose(true);
            DensitometerInput?.CloseDense();

        }
        private void OnOnClose(bool close)
        {
            OnClose?.Invoke(this, close);
        }
    }
}
