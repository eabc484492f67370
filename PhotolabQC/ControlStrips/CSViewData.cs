/*
 * Drives a control-strip maintenance window. An update command downloads control strip data,
 * writes it into a QCData3.db file in the current directory, reloads the displayed list from the
 * IData service and shows the resulting message. An IsBusy flag is set for the whole update,
 * disabling both update and close until it clears, and progress reported by the loader is shown
 * through TextBlockProgress. Closing raises CloseEvent for the hosting window to handle instead of
 * closing anything itself.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using CommonValues;
using DataValues.Interfaces;
using DataValues.Records;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Upgrade;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.ControlStrips;

public class CSViewData : ObservableObject
{
    private readonly ILogger _logger;
    public event EventHandler? CloseEvent;

    /// <summary>
    /// Private and not change-notified; it only gates the two commands.
    /// </summary>
    private bool _isBusy;

    public CSViewData()
    {
        _logger = ServiceHelper.Services.GetService<ILogger<CSViewData>>();
        UpdateCommand = new AsyncRelayCommand(OnUpdateAsync, CanUpdate);
        CloseCommand = new RelayCommand(OnClose, CanClose);
    }

    private bool CanClose()
    {
        return !IsBusy;
    }

    private void OnClose()
    {
        OnCloseEvent();
    }

    public ICommand UpdateCommand { set; get; }
    public ICommand CloseCommand { set; get; }
    public ObservableCollection<ControlStripItem> ControlStripItems { set; get; } = new();

    private bool CanUpdate()
    {
        return !IsBusy;
    }

    private string _textBlockProgress = string.Empty;

    private bool IsBusy
    {
        get => _isBusy;
        set
        {
            if (value == _isBusy) return;
            _isBusy = value;
            ((IRelayCommand)CloseCommand).NotifyCanExecuteChanged();
            ((IRelayCommand)UpdateCommand).NotifyCanExecuteChanged();
        }
    }

    private async Task OnUpdateAsync()
    {
        IsBusy = true;
        try
        {
            // Relative to the process's current working directory, which may differ from the
            // executable's folder.
            var localData = System.IO.Path.Combine(Environment.CurrentDirectory, "QCData3.db");
            await UpdateDb(localData);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred while updating control strips.");
            MessageBox.Show("Could not update control strips", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
        finally
        {
            // Cleared in finally so a failed update re-enables Update and Close.
            IsBusy = false;
        }
    }

    private async Task UpdateDb(string db)
    {
        var loadData = new LoadCsData();
        loadData.UpdateDb += LoadData_UpdateDb;
        // The same downloaded data is passed to both UpdateCsData calls.
        var downloaded = await loadData.GetDownloaded();
        await loadData.UpdateCsData(downloaded, null);
        // Captured after the first update and before the second, so the value put back is the one
        // in effect after the null-target call.
        var dataFile = NET6Data.DataManager.DataFile;
        var message = await loadData.UpdateCsData(downloaded, db);
        // The second update points DataManager at db; the program's data file is set back.
        NET6Data.DataManager.DataFile = dataFile;
        await AddControlStripsAsync();
        // Item2 of the tuple returned by the second update is shown after the list has been
        // refreshed.
        MessageBox.Show(message.Item2);
    }

    public async Task AddControlStripsAsync()
    {
        try
        {
            // Resolved on every call. A missing service becomes an exception before Clear, which
            // leaves the list as it was, while a failure after Clear leaves it empty.
            var controlStripData = ServiceHelper.Services.GetService<IData>();
            if (controlStripData == null)
            {
                throw new Exception("Data service not available");
            }

            ControlStripItems.Clear();

            foreach (var controlStrip in await controlStripData.ControlStripsAsync())
            {
                ControlStripItems.Add(controlStrip);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "An error occurred while adding control strips.");
            MessageBox.Show("An error occurred while adding control strips.", "Error", MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }

    public string TextBlockProgress
    {
        get => _textBlockProgress;
        private set
        {
            if (value == _textBlockProgress) return;
            _textBlockProgress = value;
            OnPropertyChanged();
        }
    }

    private void LoadData_UpdateDb(object sender, UpdateEventArgs updateEventArgs)
    {
        // For example, Percent 40 and Message "Copying" show as "40% Copying " with a trailing
        // space.
        TextBlockProgress = $"{updateEventArgs.Percent}% {updateEventArgs.Message} ";
    }

    protected virtual void OnCloseEvent()
    {
        CloseEvent?.Invoke(this, EventArgs.Empty);
    }
}
