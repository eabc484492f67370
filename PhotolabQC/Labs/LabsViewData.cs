/*
 * View model that shows each lab as a TabItem whose header is a TextBlock and whose content is a
 * UCLabDetail. Lab data comes from IData, resolved through ServiceHelper. The add, delete and
 * close commands decide whether they can run from three things: the tab count against the Labs
 * setting, the AddLabSelected flag and SelectedTab. AddLabSelected is set while a new lab is
 * unsaved and cleared when that lab's labSaved reports success. isUpdated gathers whether anything
 * changed and is handed to the owner through CloseEventHandler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommonValues;
using DataValues.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.Labs;

public partial class LabsViewData : ObservableObject
{
    /// <summary>
    /// Starts false and is only ever set to true: on add, on a successful delete, or on a
    /// successful save.
    /// </summary>
    private bool isUpdated;
    public event EventHandler<bool> CloseEventHandler;
    public IRelayCommand AddLabCommand { get; set; }
    
    public IRelayCommand DeleteLabCommand { get; set; }
    public IRelayCommand CloseCommand { get; set; }
    
    /// <summary>
    /// Header text for a lab created by the add command until it is saved under its own name.
    /// </summary>
    private const string newLab = "New Lab";

    public ObservableCollection<TabItem> LabDetailsItems { get; set; } = new();
    private TabItem? _selectedTab;
    public LabsViewData()
    {
        AddLabCommand = new AsyncRelayCommand(OnAddLabAsync, CanAddLab);
        DeleteLabCommand = new AsyncRelayCommand(OnDeleteLabAsync, CanDeleteLab);
        CloseCommand = new RelayCommand(OnClose);
    }

    private void OnClose()
    {
        // If any tab has unsaved changes, closing continues only when the user answers Yes; No is
        // the default button.
        if (IsDirty && MessageBox.Show("An item has changed, do you want to close without saving?", "Close", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) != MessageBoxResult.Yes)
        {
            return;
        }
        // The owning window closes itself from this event and receives isUpdated.
        CloseEventHandler?.Invoke(this, isUpdated);
        
        
        
    }

    private bool CanAddLab()
    {
        // The Labs setting caps the tab count; for example, with a limit of 2 and two tabs open,
        // add is disabled.
        if (LabDetailsItems.Count >= Properties.Settings.Default.Labs)
        {
            return false;
        }

        // Only one unsaved new lab may exist at a time.
        return !AddLabSelected;
    }

    /// <summary>
    /// Computed from the tab count, so callers raise its change notification by name after adding
    /// or removing tabs.
    /// </summary>
    public bool ShowAddLab
    {
        get
        {
            if (LabDetailsItems.Count >= Properties.Settings.Default.Labs)
            {
                return false;
            }

            return true;
        }
    }

    private bool _addLabSelected;
    private bool AddLabSelected
    {
        get => _addLabSelected;
        set
        {
            _addLabSelected = value; 
            // The add command is re-evaluated on every change so its button follows the
            // pending-new-lab state.
            AddLabCommand.NotifyCanExecuteChanged();
        }
    }
    
    private async Task OnAddLabAsync()
    {
        // Set before the await so a second click cannot start another new lab while this one is
        // being created.
        AddLabSelected = true;
        SelectedTab = await AddLabAsync(Guid.NewGuid(), newLab);
        isUpdated = true;
        
    }

    private bool CanDeleteLab()
    {
        if (SelectedTab == null)
        {
            return false;
        }

        // Delete is refused while a new lab is still unsaved.
        return !AddLabSelected;
    }
    private async Task OnDeleteLabAsync()
    {
        if (SelectedTab?.Content is UCLabDetail ucLabDetail &&
            MessageBox.Show("Are you sure you want to delete all the data for this lab: " + ucLabDetail.LabName + "?", "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question,
                MessageBoxResult.No) == MessageBoxResult.Yes)
        {
            var data = ServiceHelper.Services.GetService<IData>();
            if (data == null)
            {
                throw new Exception("Data service not available");
            }

            // The tab is removed only when the data layer reports success; a false result leaves
            // the tab in place.
            var res = await data.DeleteLabAsync(ucLabDetail.GetId());
            if (res)
            {
                LabDetailsItems.Remove(SelectedTab);
                isUpdated = true;
            }

            OnPropertyChanged("ShowAddLab");
        }

        // Both commands are refreshed whether or not anything was deleted, including when the user
        // answered No.
        AddLabCommand.NotifyCanExecuteChanged();
        DeleteLabCommand.NotifyCanExecuteChanged();
    }

    public async Task LoadLabAsync(Guid labId)
    {
        // Cleared first so only the requested lab appears; its key is the lab id and its value is
        // the header name.
        LabDetailsItems.Clear();
        var data = ServiceHelper.Services.GetService<IData>();
        if (data == null)
        {
            throw new Exception("Data service not available");
        }
        var labData = await data.GetLabKeyValueAsync(labId);
        SelectedTab = await AddLabAsync(labData.Key, labData.Value);
        AddLabCommand.NotifyCanExecuteChanged();
    }

    
    public async Task LoadLabsAsync()
    {
        var data = ServiceHelper.Services.GetService<IData>();
        // The Labs limit is passed to the data layer, and the null-forgiving operator assumes the
        // service is registered.
        var labs = await data!.GetLabsDictAsync(Properties.Settings.Default.Labs);
        LabDetailsItems.Clear();
        foreach (var lab in labs)
        {
           await AddLabAsync(lab.Key, lab.Value);
        }
        AddLabCommand.NotifyCanExecuteChanged();
        DeleteLabCommand.NotifyCanExecuteChanged();
        // If no labs are stored, a new lab tab is created at once, which also sets AddLabSelected.
        // If exactly one is stored, it is selected; with more, the selection is left to the user.
        if (LabDetailsItems.Count == 0)
        {
            await OnAddLabAsync();
        }
        else if (LabDetailsItems.Count == 1)
        {
            SelectedTab = LabDetailsItems.First();
        }
    }
    /// <summary>
    /// The UCLabDetail gets its id and has its labSaved hooked before the tab joins
    /// LabDetailsItems, so a visible tab always has its lab loaded.
    /// </summary>
    private async Task<TabItem> AddLabAsync(Guid labDataId, string labDataName)
    {
        TabItem tab = new TabItem();
        // Focusing a tab and clicking its header both set SelectedTab.
        tab.GotFocus += Tab_GotFocus;
        TextBlock txtHeader = new TextBlock();
        txtHeader.Text = labDataName;
        txtHeader.MouseDown += TxtHeader_MouseDown;
        tab.Header = txtHeader;
        UCLabDetail ucLabDetail = new UCLabDetail();
        ucLabDetail.ucLabDetailViewData.labSaved += UcLabDetailViewData_labSaved;
        await ucLabDetail.SetIdAsync(labDataId);
        tab.Content = ucLabDetail;
        LabDetailsItems.Add(tab);
        OnPropertyChanged("ShowAddLab");
        return tab;
    }

    private void UcLabDetailViewData_labSaved(object sender, bool success, string name)
    {
        // A successful save renames the currently selected tab's header.
        if (success) SelectedTab?.Header = name;
        isUpdated |= success;
        // Success clears AddLabSelected and re-enables add; a failed save sets it, which blocks
        // add and delete until a save succeeds.
        AddLabSelected = !success;
    }

    /// <summary>
    /// Every tab built by AddLabAsync holds a UCLabDetail, which the cast relies on.
    /// </summary>
    public bool IsDirty => LabDetailsItems.Any(p => ((UCLabDetail)p.Content)!.IsDirty);
    public void Removelabs()
    {
        // Unhooks each header's MouseDown and detaches the UCLabDetail from its tab before the
        // collection is emptied.
        foreach (var item in LabDetailsItems)
        {
            // remove header
            if (item.Header is TextBlock txtHeader)
            {
                txtHeader.MouseDown -= TxtHeader_MouseDown;
            }
            
            // remove content
            item.Content = null;
        }

        LabDetailsItems.Clear();
    }

    private void TxtHeader_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // The header TextBlock's logical parent is the TabItem it was assigned to as Header.
        if (((sender as TextBlock)?.Parent is TabItem tab))
        {
            SelectedTab = tab;
            DeleteLabCommand.NotifyCanExecuteChanged();
        }
    }

    public TabItem SelectedTab
    {
        get => _selectedTab;
        set
        {
            // The equality check avoids repeated notifications when the same tab is reselected.
            if (Equals(value, _selectedTab))
            {
                return;
            }
            _selectedTab = value;
            DeleteLabCommand.NotifyCanExecuteChanged();
            OnPropertyChanged();
        }
    }

    private void Tab_GotFocus(object? sender, RoutedEventArgs e)
    {
        // A sender that is not a TabItem gives null, which clears the selection.
        TabItem? tabItem = sender as TabItem;
        SelectedTab = tabItem;
        DeleteLabCommand.NotifyCanExecuteChanged();
    }
}
