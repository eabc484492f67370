/*
 * Backs a window for deleting stored aim and result records. It loads both lists from the IData
 * service resolved at construction, tracks which rows the user has selected, and deletes them
 * after a Yes/No confirmation. The window's Loaded handler must run first, because it stores the
 * window reference that the select-all and close commands act on, and then loads aims followed by
 * results. Each delete sends only the ids of selected rows still present in the list, then removes
 * just the ids the service returns and refreshes the count properties computed from the
 * collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CommonValues;
using DataValues.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using NET6Data;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.CleanData;

public class CleanDataViewData : ObservableObject
{
    /// <summary>
    /// Set from the Loaded event sender; the select-all and close handlers dereference it.
    /// </summary>
    public required CleanDataWindow cleanDataWindow;
    private IData _data;

    public CleanDataViewData()
    {
        // Resolved once, and every load and delete goes through this instance.
        _data = ServiceHelper.Services.GetService<IData>();

        // The commands are built here, before any selection setter runs, because those setters
        // call NotifyCanExecuteChanged on them.
        RemoveSelectedAimsCommand = new AsyncRelayCommand(OnRemoveAimsSelectedAsync, CanRemoveSelectedAims);
        SelectAllAimsCommand = new RelayCommand(OnSelectAllAims, CanSelectAllAims);
        GetAimsCommand = new AsyncRelayCommand(OnGetAimsAsync, CanGetAims);
        
        RemoveSelectedResultsCommand = new AsyncRelayCommand(OnRemoveSelectedResultsAsync, CanRemoveSelectedResults);
        SelectAllResultsCommand = new RelayCommand(OnSelectAllResults, CanSelectAllResults);
        GetResultsCommand = new AsyncRelayCommand(OnGetResultsAsync, CanGetResults);

        CloseCommand = new RelayCommand(OnClose);
    }

    private bool CanGetResults()
    {
        return true;
    }

    private async Task OnGetResultsAsync()
    {
        await GetResultData();
    }

    private bool CanGetAims()
    {
        return true;
    }

    private async Task OnGetAimsAsync()
    {
        await GetAimData();
    }


    public ObservableCollection<OldAimData> Aims { get; set; } = new ObservableCollection<OldAimData>();

    private async Task GetResultData()
    {
        // SelectedDateTime is read at call time, so changing it only affects the next reload.
        var oldData = await _data.FindOldResults(SelectedDateTime);
        Results.Clear();
        foreach (var old in oldData)
        {
            Results.Add(old);
        }

        // Select All for results depends on Results having items, so it must be re-queried after
        // each reload, as must the computed ResultCount.
        SelectAllResultsCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(ResultCount));
    }

    private async Task GetAimData()
    {
        var oldData = await _data.FindOldAims();
        Aims.Clear();
        foreach (var old in oldData)
        {
            Aims.Add(old);
        }
        SelectAllAimsCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(AimsCount));
    }

    private bool CanSelectAllAims()
    {
        return true;
    }

    private void OnSelectAllAims()
    {
        cleanDataWindow.dataGridAims.SelectAll();
        cleanDataWindow.dataGridAims.Focus();
    }

    public IRelayCommand GetAimsCommand { set; get; }
    public IRelayCommand RemoveSelectedAimsCommand { set; get; }
    public IRelayCommand SelectAllAimsCommand { set; get; }

    private bool CanRemoveSelectedAims()
    {
        return SelectedAimCount > 0;
    }

    private async Task OnRemoveAimsSelectedAsync()
    {
        if (SelectedAims == null) return;

        var messageBoxResult =
            MessageBox.Show($"Permanently delete {SelectedAimCount} aims?",
                "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (messageBoxResult != MessageBoxResult.Yes) return;

        // Each selected row is cast to OldAimData and matched by Id against Aims, and rows no
        // longer in Aims are skipped; for example, three selected rows of which one was already
        // removed send two ids.
        IList<OldAimData> deleted = new List<OldAimData>();
        IList<Guid> guids = new List<Guid>();
        foreach (var selected in SelectedAims)
        {
            var oldAimData = (OldAimData) selected;
            var old = Aims.FirstOrDefault(p => p.Id == oldAimData.Id);
            if (old == null) continue;
            deleted.Add(old);
            guids.Add(old.Id);
        }

        // The service returns the ids it deleted, or null on failure; on null nothing is removed
        // from the list.
        var del=await _data.DeleteAimsAsync(guids);
        if (del == null)
        {
            MessageBox.Show("There was an error encountered");
            return;
        }
        // Only returned ids are removed, so if two ids were sent and one comes back, one row stays
        // listed.
        foreach (var oldData in del)
        {
            var old = Aims.FirstOrDefault(p => p.Id == oldData);
            if (old != null)

            {
                Aims.Remove(old);
            }
        }
        OnPropertyChanged(nameof(AimsCount));
    }

    private IList _selectedAims;

    /// <summary>
    /// There is no equality check, so each assignment re-raises the count and re-queries Remove,
    /// which enables once SelectedAimCount is above zero.
    /// </summary>
    public IList SelectedAims
    {
        get => _selectedAims;
        set
        {
            _selectedAims = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(SelectedAimCount));
            RemoveSelectedAimsCommand.NotifyCanExecuteChanged();
        }
    }
    
    public int AimsCount => Aims.Count;
    /// <summary>
    /// Zero when no selection list has been assigned yet.
    /// </summary>
    public int SelectedAimCount => SelectedAims?.Count ?? 0;

    /// <summary>
    /// Defaults to six months before the view model was created.
    /// </summary>
    private DateTime _selectedDateTime = DateTime.Now.AddMonths(-6);
    public ObservableCollection<OldData> Results { get; set; } = new ObservableCollection<OldData>();


    public DateTime SelectedDateTime
    {
        get => _selectedDateTime;
        set
        {
            // Assigning the same instant leaves the value untouched and raises nothing.
            if (value.Equals(_selectedDateTime)) return;
            _selectedDateTime = value;
            OnPropertyChanged();
        }
    }
    
    /// <summary>
    /// Unlike select-all for aims, this stays disabled until a reload fills Results.
    /// </summary>
    private bool CanSelectAllResults()
    {
        return Results.Any();
    }

    private void OnSelectAllResults()
    {
        cleanDataWindow.dataGridResults.SelectAll();
        cleanDataWindow.dataGridResults.Focus();
    }

    public IRelayCommand GetResultsCommand { set; get; }
    public IRelayCommand RemoveSelectedResultsCommand { set; get; }
    public IRelayCommand SelectAllResultsCommand { set; get; }

    private bool CanRemoveSelectedResults()
    {
        return SelectedResultCount > 0;
    }

    private async Task OnRemoveSelectedResultsAsync()
    {
        if (SelectedResults == null) return;

        var messageBoxResult =
            MessageBox.Show($"Permanently delete {SelectedResultCount} results?",
                "Delete", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
        if (messageBoxResult != MessageBoxResult.Yes) return;

        IList<OldData> deleted = new List<OldData>();
        IList<Guid> guids = new List<Guid>();
        // Uses the same id matching as the aims delete, against Results and OldData.
        foreach (var selected in SelectedResults)
        {
            var oldData = (OldData) selected;
            var old = Results.FirstOrDefault(p => p.Id == oldData.Id);
            if (old == null) continue;
            deleted.Add(old);
            guids.Add(old.Id);
        }

        var del=await _data.DeleteResultsAsync(guids);
        if (del == null)
        {
            MessageBox.Show("There was an error encountered");
            return;
        }
        foreach (var oldData in del)
        {
            var old = Results.FirstOrDefault(p => p.Id == oldData);
            if (old != null)

            {
                Results.Remove(old);
            }
        }
        OnPropertyChanged(nameof(ResultCount));
    }

    /// <summary>
    /// Acts on the grid directly and does not move focus, unlike OnSelectAllResults.
    /// </summary>
    public void SelectAllResults_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        cleanDataWindow.dataGridResults.SelectAll();
    }

    /// <summary>
    /// Read through on each get, and no change notification is raised if DataManager.DataFile
    /// changes.
    /// </summary>
    public string DataFile => DataManager.DataFile;
    private IList _selectedResults;

    public IList SelectedResults
    {
        get => _selectedResults;
        set
        {
            _selectedResults = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(SelectedResultCount));
            RemoveSelectedResultsCommand.NotifyCanExecuteChanged();
        }
    }

    public int ResultCount => Results.Count;
    public int SelectedResultCount => SelectedResults?.Count ?? 0;

    public ICommand CloseCommand { set; get; }

    private void OnClose()
    {
        cleanDataWindow.Close();
    }

    public void CleanDataWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The sender is cast and kept so later commands can reach the grids and Close.
        cleanDataWindow = (CleanDataWindow)sender;
        Initialize();
    }

    /// <summary>
    /// Aims are loaded fully before results are requested, so the two service calls made here do
    /// not overlap.
    /// </summary>
    private async Task Initialize()
    {
        await GetAimData();
        await GetResultData();
    }
}
