/*
 * Drives a window of density input tabs. Once more than two source tabs are complete, an Average
 * tab is built and kept last, refreshed through AverageCalcs.OnAverage, and removed when too few
 * remain. Enter merges the selected tab's values into InputDensitySettings step by step. Tab
 * changes and all-set events re-evaluate the commands, and the densitometer's all-set event opens
 * a further tab. AddTab passes DensitometerInput, ControlStripId and ProcessType to each new tab,
 * so they are set first. Tabs added through the dispatcher appear only when InputDispatcher is
 * set.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues.Extensions;
using DataValues.Helper;
using DataValues.Observables;
using PhotoLabQc.Densitometer;
using PhotoLabQc.Input;

namespace PhotoLabQc.MultiInput;

public class InputDensitiesViewData : ObservableObject
{
    public RelayCommand AddTabCommand { get; set; }
    public RelayCommand AverageCommand { get; set; }
    public RelayCommand RemoveCommand { get; set; }
    public RelayCommand EnterCommand { get; set; }
    

    public ObservableCollection<UCInputTab> TabItems { get; set; } = new ObservableCollection<UCInputTab>();

    private IList<DensitySettingValue> _inputDensitySettings = new List<DensitySettingValue>();

    public InputDensitiesViewData()
    {
        AddTabCommand = new RelayCommand(OnAddTab, CanAddTab);
        AverageCommand = new RelayCommand(OnAverage, CanAverage);
        RemoveCommand = new RelayCommand(OnRemove, CanRemove);
        EnterCommand = new RelayCommand(OnEnter, CanEnter);
    }

    private Densitometer.Densitometer? _densitometerInput;

    public Densitometer.Densitometer? DensitometerInput
    {
        get => _densitometerInput;
        set
        {
            _densitometerInput = value;
            if (value == null) return;
            if (_densitometerInput != null)
            {
                _densitometerInput.OnAllSet += _densitometerInput_OnAllSet;
            }
        }
    }

    /// <summary>
    /// Opens a tab only when every tab is complete, the Average tab included. CanAddTab, by
    /// contrast, ignores the Average tab.
    /// </summary>
    private void _densitometerInput_OnAllSet(object? sender, EventArgs eventArgs)
    {
        // check all tabs are set
        if (TabItems.All(p => p.InputDensViewData.AllSet == true))
        {
            // create new tab only if all existing tabs are set
            AddTab();
        }
    }

    /// <summary>
    /// Result of the last CanAddTab run, read by CanAverage. CanAddTab signals AverageCommand after
    /// updating it.
    /// </summary>
    private bool _addTabsetting = false;
    private UCInputTab? _selectedTab;
    private Guid _controlStripId;
    private string? _processType;

    private bool CanAddTab()
    {
        _addTabsetting = TabItems.Where(p => p.IsAverage == false)
            .All(p => p.InputDensViewData.AllSet == true);
        AverageCommand.NotifyCanExecuteChanged();
        return _addTabsetting;
    }

    private void OnAddTab()
    {
        AddTab();
    }

    /// <summary>
    /// Starts the tab from InputDensitySettings, which Enter keeps updated, so it begins with the
    /// latest entered values.
    /// </summary>
    private void AddTab()
    {
        var newDensities = DensitySettingHelper.CopyDensitySettings(InputDensitySettings);
        InputDispatcher?.Invoke(new Action(() => { AddTab(newDensities, 0); }));
    }

    private bool CanRemove()
    {
        return TabItems.Any(p => p.IsSelected == true);
    }

    /// <summary>
    /// GetAverage follows the removal. Removing one of three complete tabs leaves two, so the
    /// Average tab goes. Removing the Average tab itself while three complete tabs remain makes
    /// GetAverage build a new one.
    /// </summary>
    private void OnRemove()
    {
        var tabItemSelected = TabItems.FirstOrDefault(p => p.IsSelected == true);
        if (tabItemSelected != null)
        {
            if (InputTab == tabItemSelected)
            {
                InputTab = null;
            }

            TabItems.Remove(tabItemSelected);
            GetAverage();

            AddTabCommand.NotifyCanExecuteChanged();
        }
    }
 
    private bool CanEnter()
    {
        if (SelectedTab == null)
        {
            return false;
        }

        return SelectedTab.InputDensViewData.AllSet;
    }

    /// <summary>
    /// Dispatcher.CurrentDispatcher belongs to the calling thread, so the merge runs inline. Each
    /// value is combined into the entry with the same step, and values without a match are skipped.
    /// </summary>
    private void OnEnter()
    {
        if (!InputDensitySettings.Any()) return; // no initial values to set

        var selectTab = SelectedTab;

        if (selectTab != null)
        {
            Dispatcher.CurrentDispatcher.Invoke(new Action(delegate
            {
                // syn with InputDensitySettings values
                foreach (var value in selectTab.InputDensViewData.DensitySettingInputValues)
                {
                    var step = value.Step;
                    var densitySetting = InputDensitySettings.FirstOrDefault(p => p.Step == step);
                    if (densitySetting != null)
                    {
                        densitySetting.Combine(value);
                    }
                }
            }));
        }
    }

    private bool CanAverage()
    {
        // Enabled only when GetAverage acts, that is with more than two complete source tabs.
        if (!CanAddAverage())
        {
            return false;
        }

        // This also requires all source tabs to be complete, as last found by CanAddTab.
        return _addTabsetting;
    }
    

    private void OnAverage()
    {
        GetAverage();

        var firstAverage = TabItems.FirstOrDefault(p => p.IsAverage == true);
    }

    /// <summary>
    /// Only complete source tabs count here. Three complete tabs give true, while two complete tabs
    /// plus any incomplete ones give false.
    /// </summary>
    private bool CanAddAverage()
    {
        var tabsAllSetCount = TabItems.Count(p => p.InputDensViewData.AllSet == true && p.IsAverage == false);
        if (tabsAllSetCount > 2)
        {
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Passing all TabItems works because OnAverage skips the Average tab. On creation, AddTab
    /// calls back into this method, which then finds the new tab and combines the same values into
    /// it.
    /// </summary>
    private void GetAverage()
    {
        var averageTab = TabItems.FirstOrDefault(p => p.IsAverage == true);

        if (!CanAddAverage())
        {
            if (averageTab != null)
            {
                TabItems.Remove(averageTab);
            }

            return;
        }

        var averageDensitySetValues = AverageCalcs.OnAverage(TabItems);

        if (averageTab == null)
        {
            InputDispatcher?.Invoke(new Action(delegate { AddTab(averageDensitySetValues, 0, true); }));
        }
        else
        {
            averageTab.InputDensViewData.DensitySettingInputValues.Combine(averageDensitySetValues);
        }
    }


    /// <summary>
    /// No change notification is raised. object.Equals uses the list's own Equals, which for
    /// List&lt;T&gt; compares references.
    /// </summary>
    public IList<DensitySettingValue> InputDensitySettings
    {
        get => _inputDensitySettings;
        set
        {
            if (object.Equals(value, _inputDensitySettings))
            {
                return;
            }

            _inputDensitySettings = value;
        }
    }

    public Guid ControlStripId
    {
        get => _controlStripId;
        set
        {
            if (value.Equals(_controlStripId))
            {
                return;
            }

            _controlStripId = value;
            OnPropertyChanged(nameof(ControlStripId));
        }
    }

    /// <summary>
    /// Selecting a tab calls SetDensValues on it and re-evaluates EnterCommand, since Enter needs a
    /// complete selected tab.
    /// </summary>
    public UCInputTab? SelectedTab
    {
        get => _selectedTab;
        set
        {
            if (object.Equals(value, _selectedTab))
            {
                return;
            }

            _selectedTab = value;
            _selectedTab?.InputDensViewData.SetDensValues();
            OnPropertyChanged(nameof(SelectedTab));
            EnterCommand.NotifyCanExecuteChanged();
        }
    }

    private UCInputTab? InputTab { get; set; }

    public string? ProcessType
    {
        get => _processType;
        set
        {
            if (value == _processType) return;
            _processType = value;
            OnPropertyChanged(nameof(ProcessType));
        }
    }

    /// <summary>
    /// A source tab's number ignores the Average tab. With #1, #2 and Average present, Count is 3,
    /// so the new header is #3, the same as with #1 and #2 alone (Count 2 plus one). New tabs go
    /// just before the Average tab, keeping it last.
    /// </summary>
    public void AddTab(IList<DensitySettingValue> densitySettingValues, int row, bool isaverage = false)
    {
        var tabItemAverage = TabItems.FirstOrDefault(p => p.IsAverage);
        string header;

        if (isaverage)
        {
            header = "Average";
        }
        else
        {
            if(tabItemAverage != null)
            {
                header = $"#{TabItems.Count}";
            }
            else header = $"#{TabItems.Count + 1}";
        }

        var inputTab = new UCInputTab(DensitometerInput!, ControlStripId, ProcessType!, densitySettingValues, header,
            row, isaverage);
        inputTab.InputDensViewData.PropertyChanged += _inputDensViewData_PropertyChanged;
        inputTab.InputTabAllSet += NewTab_InputTabAllSet;
        if (tabItemAverage != null)
        {
            var tabIndex = TabItems.IndexOf(tabItemAverage);
            TabItems.Insert(tabIndex, inputTab);
        }
        else
        {

            TabItems.Add(inputTab);
        }

        // The average is recomputed whenever an Average tab exists or enough complete source tabs
        // now allow one.
        if (tabItemAverage != null || CanAddAverage())
        {
            GetAverage();
        }

        if (!isaverage)
        {
            inputTab.IsSelected = true;
        }

       
        AddTabCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// A source tab becoming complete refreshes the average. The Average tab's own signal returns
    /// before AddTabCommand is re-evaluated.
    /// </summary>
    private void NewTab_InputTabAllSet(object sender, bool allSet)
    {
        if (allSet)
        {
            if (((UCInputTab)sender).IsAverage)
            {
                return;
            }
            else GetAverage();
        }

        InputDispatcher?.Invoke(new Action(() => { AddTabCommand.NotifyCanExecuteChanged(); }));
    }

    public Dispatcher? InputDispatcher { get; set; } = null;

    /// <summary>
    /// Any change in any tab's view data re-evaluates these commands, and AverageCommand follows
    /// through CanAddTab.
    /// </summary>
    private void _inputDensViewData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        AddTabCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
        EnterCommand.NotifyCanExecuteChanged();
        
    }
}
