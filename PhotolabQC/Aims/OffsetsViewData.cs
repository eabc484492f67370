/*
 * Lets the user create, edit and delete adjust offsets (named sets of density setting values) for
 * the control strip chosen in a ControlStripsViewData. Any change on that source reloads the
 * strip's plain control values and its offset names. Selecting an offset reloads the control
 * values and applies its stored values to them. Save writes under the selected key, or under a new
 * Guid when nothing is selected, and then reloads. Delete is refused while any aim uses the
 * offset. The IData service is resolved on each call and throws if it is missing, and the
 * commands' enabled states are refreshed after every state change.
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
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace PhotoLabQc.Aims
{
    public sealed class OffsetsViewData : CommunityToolkit.Mvvm.ComponentModel.ObservableObject
    {
        public CommunityToolkit.Mvvm.Input.IRelayCommand AddCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand SaveCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand DeleteCommand { get; set; }
        public CommunityToolkit.Mvvm.Input.IRelayCommand OnSelectedAdjustCommand { get; set; }

        //-------------
        Dictionary<Guid, string> _adjustNames = new();
        IList<DensitySettingValue> _adjustmentValues = new System.Collections.Generic.List<DensitySettingValue>();
        string _processType = String.Empty;
        KeyValuePair<Guid, string>? _selectedAdjust;
        private string _newAdjName = String.Empty;
        private string? _newName;
        private ControlStripItem? _selectedControlStrip;

        public OffsetsViewData()
        {
            SaveCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand( OnSave, CanSave);
            DeleteCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand( OnDelete, CanDelete);
            AddCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand(OnAdd, CanAdd);
            OnSelectedAdjustCommand = new CommunityToolkit.Mvvm.Input.AsyncRelayCommand<object>(OnSelectAdjust);
        }

        //-------------
        public ControlStripsViewData controlStripsViewData
        {
            // Write-only: it subscribes to the source's changes and keeps no reference to it, so
            // later handlers read the source from the event sender.
            set
            {
                value.PropertyChanged += _controlStripsViewData_PropertyChanged;
            }
        }

        private void _controlStripsViewData_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)      
        {
            // The task is discarded so the event handler can stay synchronous, which means the
            // reload finishes some time after the handler has returned.
            _ = _controlStripsViewData_PropertyChangedAsync(sender, e);
        }
        private async Task _controlStripsViewData_PropertyChangedAsync(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            ControlStripsViewData? controlStripsViewData = sender as ControlStripsViewData;

            // Runs on every property change of the source, whatever its name, so the current
            // selection is always reloaded before both name fields are cleared.
            await SelectControlStrip(controlStripsViewData!.SelectedControlStripItem);
            NewName = string.Empty;
            NewAdjName = string.Empty;
        }

        private bool CanAdd()
        {
            if (_selectedControlStrip == null)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Clearing the selection first means the next Save gets a new Guid and creates a new
        /// offset instead of overwriting the one that was selected.
        /// </summary>
        private async Task OnAdd()
        {
            _selectedAdjust = null;
            NewAdjName = string.Empty;
            // GetService returns null rather than throwing when IData is not registered, so the
            // null check turns that case into an explicit failure.
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            if (_selectedControlStrip != null)
            {
                AdjustmentValues = await data.ControlValuesAsync(_selectedControlStrip.Id);
            }
        }

        private bool CanDelete()
        {
            if (SelectedAdjust == null)
            {
                return false;
            }
            return true;
        }
        private async Task OnDelete()
        {
            if (_selectedControlStrip == null)
            {
                return;
            }
            if (SelectedAdjust == null)
            {
                return;
            }
            var name = SelectedAdjust.Value.Value;
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }

            // Offsets still referenced by aims must not be removed; the returned collection holds
            // one line of text for each aim that uses this offset.
            var aims = await data.GetAdjustOffsetAimsAsync(SelectedAdjust.Value.Key);
            if (aims.Any())
            {
                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                foreach (var aim in aims)
                {
                    stringBuilder.AppendLine(aim);
                }

                // For example, two aims give "2 aims", and exactly one gives "this aim".
                string aimsText = aims.Count == 1 ? "this aim" : $"{aims.Count} aims";
                MessageBox.Show($"Cannot delete this adjust offset, it is used in {aimsText}:{Environment.NewLine}{stringBuilder}", "Delete", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                return;
            }

            // The default button is No, so dismissing the dialog with the default leaves the
            // offset in place.
            var result = MessageBox.Show("Delete " + name + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);

            if (result != MessageBoxResult.Yes)
            {
                return;
            }

            if (await data.DeleteAdjust(SelectedAdjust.Value.Key))
            {
                // Reloading also clears the selection, because the deleted key no longer exists.
                await GetDensitySettingValues(_selectedControlStrip.Id);
                MessageBox.Show(name + " Deleted", "Delete", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(name + " Not Deleted", "Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
            }

        }

        /// <summary>
        /// Needs at least one value, and every value must report AllSet; for example, three values
        /// with one unset keep Save disabled.
        /// </summary>
        private bool CanSave()
        {
            if (!AdjustmentValues.Any())
            {
                return false;
            }
            if (AdjustmentValues.All(p=>p.AllSet))
            {
                return true;
            }
            return false;
        }
        private async Task OnSave()
        {
            if (_selectedControlStrip == null)
            {
                return;
            }
            if (await Save())
            {
                await GetDensitySettingValues(_selectedControlStrip.Id);
            }
        }

        private async Task<bool> Save()
        {
            if (_selectedControlStrip == null)
            {
                return false;
            }
            if (!AdjustmentValues.Any())
            {
                MessageBox.Show($"Not Saved, no values", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }
            // With a selection this overwrites that offset under its existing key; without one, a
            // new Guid creates a new offset named by NewAdjName.
            var adjustId = SelectedAdjust != null ? SelectedAdjust.Value.Key : Guid.NewGuid();
            var adjustName = NewAdjName;
            if (await data.SaveAdjusts(adjustId, _selectedControlStrip.Id, adjustName, "", AdjustmentValues))
            {
                MessageBox.Show($"Saved", "Save", MessageBoxButton.OK, MessageBoxImage.Information);
                return true;
            }
            MessageBox.Show($"Not Saved", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return false;
        }

        /// <summary>
        /// Values are loaded before the field is stored. A null strip leaves the loaded values and
        /// ProcessType as they were, but it still clears the stored strip, which disables Add.
        /// </summary>
        private async Task SelectControlStrip(ControlStripItem? selectedControlStrip)
        {
            if (selectedControlStrip != null)
            {
                await GetDensitySettingValues(selectedControlStrip.Id);
                ProcessType = selectedControlStrip.NPR;
            }
            _selectedControlStrip = selectedControlStrip;
            AddCommand.NotifyCanExecuteChanged();
        }




        public Dictionary<Guid, string> AdjustNames
        {
            get => _adjustNames;
            set
            {
                // Equals on a dictionary compares instances, so any newly assigned dictionary
                // raises the change even when its contents are the same.
                if (Equals(value, _adjustNames))
                {
                    return;
                }

                _adjustNames = value;
                OnPropertyChanged();
            }
        }
        public IList<DensitySettingValue> AdjustmentValues
        {
            get => _adjustmentValues;
            set
            {
                if (Equals(value, _adjustmentValues))
                {
                    return;
                }

                _adjustmentValues = value;
                // Each item is watched so that editing a single value re-checks whether Save may
                // run, without the list itself being replaced.
                foreach (var p in AdjustmentValues)
                {
                    p.PropertyChanged += DensitySettingValue_PropertyChanged;
                }
                OnPropertyChanged();
                SaveCommand.NotifyCanExecuteChanged();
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

        public string NewAdjName
        {
            get => _newAdjName;
            set
            {
                if (value == _newAdjName)
                {
                    return;
                }

                _newAdjName = value;
                OnPropertyChanged();
            }
        }

        private string? NewName
        {
            get => _newName;
            set
            {
                if (value == _newName)
                {
                    return;
                }

                _newName = value;
                OnPropertyChanged();
                // Save is re-evaluated here as well, although CanSave only looks at
                // AdjustmentValues.
                SaveCommand.NotifyCanExecuteChanged();
            }
        }
        private async Task OnSelectAdjust(object? arg)
        {
            // An argument that is not a boxed KeyValuePair<Guid, string> becomes null and is
            // treated as clearing the selection.
            var value = arg as KeyValuePair<Guid, string>?;

            // Choosing the already selected offset does nothing; reloading the strip clears the
            // selection so that the same offset can be loaded again.
            if (_selectedAdjust.Equals(value))
            {
                return;

            }
            if (value != null)
            {
                // Values are loaded before the selection is stored, so SelectedAdjust changes only
                // after its values are in place.
                await GetAdjustmentValues(value.Value.Key);
                NewAdjName = value.Value.Value;
            }
            _selectedAdjust = value;
            OnPropertyChanged(nameof(SelectedAdjust));

            DeleteCommand.NotifyCanExecuteChanged();
        }
        public KeyValuePair<Guid, string>? SelectedAdjust => _selectedAdjust;

        private async Task GetDensitySettingValues(Guid csid)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }

            // Assigning through the property re-subscribes to the new items and refreshes Save
            // before the names are replaced.
            AdjustmentValues = await data.ControlValuesAsync(csid);
            AdjustNames = await data.GetAdjustsAsync(csid);
            // The plain control values belong to no offset, so no offset stays selected: a later
            // save makes a new one, and the same offset can be selected and loaded again.
            _selectedAdjust = null;
            OnPropertyChanged(nameof(SelectedAdjust));
            DeleteCommand.NotifyCanExecuteChanged();
        }

        private async Task GetAdjustmentValues(Guid? adjustId)
        {
            if (!adjustId.HasValue)
            {
                return;
            }
            if (_selectedControlStrip == null)
            {
                return;
            }

            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }

            // Fresh control values are fetched first so that the stored offset values are applied
            // to a new list and not to the one that was shown before.
            AdjustmentValues = await data.ControlValuesAsync(_selectedControlStrip.Id);
            CalcResults.SetDensityValues(await data.AdjustmentValues(adjustId.Value), AdjustmentValues);

            // Applying values may change items in the list without the list being replaced, so
            // Save's state is refreshed explicitly.
            SaveCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Any property change on any watched value triggers the check, not only changes that
        /// affect AllSet.
        /// </summary>
        private void DensitySettingValue_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            SaveCommand.NotifyCanExecuteChanged();
              
        }
    }
}
