/*
 * Shows the reference strips of whichever control strip is selected in ControlStripsViewData. Any
 * property change on that source reloads the reference names for its selected strip and makes the
 * panel visible. Choosing a name through SelectReferenceCommand loads that reference's density
 * values and the aims that use it. Save turns the shown values into readings and stores them under
 * the selected reference, while Delete removes it and reloads the names. The stored strip and the
 * selected reference are state shared by these steps, and Save and Delete return early until a
 * reference has been selected.
 */
using CommonValues;
using DataValues;
using DataValues.Calculation;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PhotoLabQc.Aims
{
    public partial class ReferenceViewData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        /// <summary>
        /// View model for reference strips: lists the references for the selected control strip and
        /// shows one strip's values and the aims that use it.
        /// </summary>
        public ICommand SaveCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public ICommand SelectReferenceCommand { get; set; }
        
        /// <summary>
        /// Values of the reference shown on screen. Each load assigns a new list, and the setter's
        /// reference-equality guard relies on that to raise its notification.
        /// </summary>
        private IList<DensitySettingValue> _referenceValues = new List<DensitySettingValue>();

        private IList<string> _associatedAims = new List<string>();
        private string _processType = string.Empty;
        private Dictionary<Guid, string> _referenceNames = new();
        private bool _isVisible;
        /// <summary>
        /// Key and name of the selected reference. It is null until one is chosen, and set to null
        /// again after a successful delete.
        /// </summary>
        private KeyValuePair<Guid, string>? _selectedReferenceId;
        /// <summary>
        /// Strip last loaded by GetReferenceNames. A later null selection does not clear it, so
        /// Save and Delete keep using the previous strip.
        /// </summary>
        private ControlStripItem? _controlStripItem;
        
        public ReferenceViewData()
        {
            // Save and Delete are synchronous RelayCommands around async void methods, so they
            // return before the data call finishes; only selection uses AsyncRelayCommand.
            SaveCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnSave, CanSave);
            DeleteCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnDelete, CanDelete);
            SelectReferenceCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand<object>(OnSelectReference);
        }

        /// <summary>
        /// The list starts empty and never null, so Delete is enabled from the start.
        /// </summary>
        private bool CanDelete()
        {
            if (ReferenceValues == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// An empty list passes All, so Save is enabled with no values loaded.
        /// </summary>
        private bool CanSave()
        {
            if (ReferenceValues == null)
            {
                return false;
            }
            if (ReferenceValues.All(p => p.AllSet))
            {
                return true;
            }
            return false;
        }

        public ControlStripsViewData controlStripsViewData
        {
            set
            {
                // Subscribe-only, as in the offsets view; repeat assignment duplicates handlers.
                value.PropertyChanged += _controlStripsViewData_PropertyChanged;
            }
        }

        private void _controlStripsViewData_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (sender == null)
            {
                return;
            }
            // The task is discarded, so this handler returns at once and a failing reload is not
            // observed here.
            _ = _controlStripsViewData_PropertyChangedAsync(sender, e);
        }

        private async Task _controlStripsViewData_PropertyChangedAsync(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ControlStripsViewData? controlStripsViewData = sender as ControlStripsViewData;
            if (controlStripsViewData != null)
            {
                // This runs on every property change of the source, not only on a change of
                // selection.
                await GetReferenceNames(controlStripsViewData.SelectedControlStripItem);
            }
        }

        /// <summary>
        /// With no strip the names are replaced by an empty dictionary, so the view sees the change,
        /// and the references are hidden.
        /// </summary>
        private async Task GetReferenceNames(ControlStripItem? controlStripItem)
        {
            if (controlStripItem == null)
            {
                ReferenceNames = new Dictionary<System.Guid, string>();
                IsVisible = false;
                return;
            }

            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new System.Exception("Data service not available");
            }

            // The strip is stored before the awaited load, so Save and Delete target it even while
            // the names are still loading.
            _controlStripItem = controlStripItem;
            ReferenceNames = await data.GetReferencesAsync(controlStripItem.Id);
            ProcessType = controlStripItem.NPR;
            IsVisible = true;
        }
        public IList<DensitySettingValue> ReferenceValues
        {
            get => _referenceValues;
            set
            {
                if (Equals(value, _referenceValues))
                {
                    return;
                }
                _referenceValues = value;
                // Handlers are attached on each assignment and never removed from the previous
                // items.
                foreach (var p in _referenceValues)
                {
                    p.PropertyChanged += DensitySettingValue_PropertyChanged;
                }
                OnPropertyChanged();
                ((CommunityToolkit.Mvvm.Input.RelayCommand)DeleteCommand).NotifyCanExecuteChanged();
                ((CommunityToolkit.Mvvm.Input.RelayCommand)SaveCommand).NotifyCanExecuteChanged();
            }
        }

        /// <summary>
        /// Names of the aims that use the selected reference, as returned by GetReferenceAimsAsync;
        /// a delete replaces them with an empty list.
        /// </summary>
        public IList<string> AssociatedAims
        {
            get => _associatedAims;
            set
            {
                if (Equals(value, _associatedAims))
                {
                    return;
                }

                _associatedAims = value;
                OnPropertyChanged();
            }
        }


        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (value == _isVisible)
                {
                    return;
                }

                _isVisible = value;
                OnPropertyChanged();
            }
        }
        public string ProcessType
        {
            get => _processType;
            set
            {
                if (value == _processType)
                {
                    return;
                }

                _processType = value;
                OnPropertyChanged();
            }
        }

        public Dictionary<System.Guid, string> ReferenceNames
        {
            get => _referenceNames;
            // SetProperty uses the default equality comparer, which for a Dictionary compares
            // references, so only a new instance raises a change.
            private set => SetProperty(ref _referenceNames, value);
        }
        /// <summary>
        /// Selecting null clears the selection but leaves the previous values and aims shown.
        /// </summary>
        private async Task OnSelectReference(object? arg)
        {
            var value = arg as KeyValuePair<System.Guid, string>?;

            // Re-selecting the same pair is ignored, which keeps edits to the loaded values.
            if (value.Equals(SelectedReferenceId))
            {
                return;
            }
            if (value != null)
            {
                var data = ServiceHelper.Services.GetService<IData>();
                if (data == null)
                {
                    throw new System.Exception("Data service not available");
                }

                // Values load before SelectedReferenceId changes. While these calls are awaited
                // the old selection is still current, and Save would write the new values under
                // it.
                var rstrip = await data.GetReferenceStripAsync(value.Value.Key);
                ReferenceValues = rstrip;

                var aims = await data.GetReferenceAimsAsync(value.Value.Key);
                AssociatedAims = aims;
            }
            SelectedReferenceId = value;
        }

        public KeyValuePair<Guid, string>? SelectedReferenceId
        {
            get => _selectedReferenceId;
            // The private setter means the selection changes only through SelectReferenceCommand
            // or a successful delete.
            private set => SetProperty<KeyValuePair<Guid, string>?>(ref _selectedReferenceId, value);
        }

        /// <summary>
        /// Saves the shown values into the selected reference strip.
        /// </summary>
        private async void OnSave()
        {
            if (SelectedReferenceId == null || _controlStripItem == null)
            {
                return;
            }
            // GetRequiredService throws if IData is not registered, instead of the explicit null
            // check used in the other methods.
            var data = ServiceHelper.Services.GetRequiredService<IData>();
            // A null result from GetDensityResult saves nothing. The result of SaveReferenceStrip
            // is neither checked nor reported to the user.
            var readings = CalcResults.GetDensityResult(ReferenceValues);
            if (readings != null)
            {
                await data.SaveReferenceStrip(_controlStripItem.Id, SelectedReferenceId.Value.Key, SelectedReferenceId.Value.Value, readings);
            }
        }

        /// <summary>
        /// Deletes the selected reference strip and lists the strip's references again.
        /// </summary>
        private async void OnDelete()
        {
            if (SelectedReferenceId == null)
            {
                return;
            }
            var data = ServiceHelper.Services.GetRequiredService<IData>();
            // Only a reported success clears the screen; on false the selection, values and aims
            // stay as they were and no message is shown.
            if (await data.DeleteReferenceStrip(SelectedReferenceId.Value.Key))
            {
                SelectedReferenceId = null;
                ReferenceValues = new List<DensitySettingValue>();
                AssociatedAims = new List<string>();
                // This passes the stored strip, so the names refresh for the strip the deleted
                // reference belonged to.
                await GetReferenceNames(_controlStripItem);
            }
        }

        /// <summary>
        /// Any property change on a value that carries this handler re-evaluates CanSave, including
        /// values from earlier lists.
        /// </summary>
        private void DensitySettingValue_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ((CommunityToolkit.Mvvm.Input.RelayCommand)SaveCommand).NotifyCanExecuteChanged();
        }
    }
}
