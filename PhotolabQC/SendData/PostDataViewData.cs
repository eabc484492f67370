/*
 * View model that runs a data transfer to a server when its command fires. Each status event from
 * the transfer is appended to ProgressCollection and scrolled into view in the PostData list box.
 * The command's enabled state follows CanPost, which is false from the start of a transfer until
 * its finally block. A click during an await therefore cannot start a second transfer from this
 * command. The status strings and flags raise change notification only when their value really
 * changes.
 */
using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.SendData;

public sealed class PostDataViewData : ObservableObject
{
    /// <summary>
    /// Replaced with a new instance on every post and only used while that transfer runs.
    /// </summary>
    private PhotoLabQc.DataTransfer.TransferData2Server transfer;

    /// <summary>
    /// Starts true so the command is enabled before any transfer.
    /// </summary>
    private bool _canPost = true;

    public PostDataViewData()
    {
        PostDataCommand = new AsyncRelayCommand<object>(OnPostDataAsync, CanPostData);
    }

    public IRelayCommand PostDataCommand { get; set; }

    private bool CanPostData(object arg) { return CanPost; }

    public ObservableCollection<PhotoLabQc.DataTransfer.TransferEventArgs> ProgressCollection { get; set; } =
        new ObservableCollection<PhotoLabQc.DataTransfer.TransferEventArgs>();

    private bool CanPost
    {
        get => _canPost;
        set
        {
            // Returning early on an unchanged value avoids raising CanExecuteChanged for nothing.
            if (_canPost == value) return;
            _canPost = value;
            // Makes bound controls re-query CanPostData, so setting false greys out the post
            // button.
            PostDataCommand.NotifyCanExecuteChanged();
        }
    }

    private async Task OnPostDataAsync(object arg)
    {
        try
        {
            // A parameter that is not a string becomes null here.
            string? whichData = arg as string;
            await OnPostData2Server(whichData);
        }
        catch (Exception e)
        {
            // Transfer failures end as a message box instead of propagating out of the command.
            MessageBox.Show($"There was an error encountered while sending data: {e.Message}", "Error",
                MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private async Task OnPostData2Server(string whichData)
    {
        // Disabled before anything else, so the command is off for the whole run, including the
        // awaits.
        CanPost = false;
        transfer = new PhotoLabQc.DataTransfer.TransferData2Server();
        // Cleared before subscribing so the list shows only the current run's events, in arrival
        // order.
        ProgressCollection.Clear();

        transfer.TransferStatusEvent += Transfer_TransferStatusEvent;
        try
        {
            await transfer.SendData(false, PhotoLabQc.Properties.Settings.Default.SiteId);
        }
        finally
        {
            // Unsubscribes so the discarded transfer object holds no reference back to this view
            // data, and enables the command again, also when SendData throws.
            transfer.TransferStatusEvent -= Transfer_TransferStatusEvent;
            CanPost = true;
        }
    }

    private void Transfer_TransferStatusEvent(object? sender, PhotoLabQc.DataTransfer.TransferEventArgs transferEventArgs)
    {
        ProgressCollection.Add(transferEventArgs);
        // The static list box stays null until a PostData window has been constructed, so the
        // scroll is skipped without one.
        if (PostData.listBoxProgress != null)
            PostData.listBoxProgress.ScrollIntoView(transferEventArgs);
    }
    
    private string _labDetailsStatus;

    public string LabDetailsStatus
    {
        get => _labDetailsStatus;
        set
        {
            // Same pattern in each property below: equal values are ignored, and a change raises
            // PropertyChanged with the caller's property name.
            if (value == _labDetailsStatus) return;
            _labDetailsStatus = value;
            OnPropertyChanged();
        }
    }

    private string _equipmentStatus;

    public string EquipmentStatus
    {
        get => _equipmentStatus;
        set
        {
            if (value == _equipmentStatus) return;
            _equipmentStatus = value;
            OnPropertyChanged();
        }
    }

    private string _siteDetailsStatus;

    public string SiteDetailsStatus
    {
        get => _siteDetailsStatus;
        set
        {
            if (value == _siteDetailsStatus) return;
            _siteDetailsStatus = value;
            OnPropertyChanged();
        }
    }

    private string _aimsStatus;

    public string AimsStatus
    {
        get => _aimsStatus;
        set
        {
            if (value == _aimsStatus) return;
            _aimsStatus = value;
            OnPropertyChanged();
        }
    }

    private string _resultsStatus;

    public string ResultsStatus
    {
        get => _resultsStatus;
        set
        {
            if (value == _resultsStatus) return;
            _resultsStatus = value;
            OnPropertyChanged();
        }
    }

    private bool _allData;

    public bool AllData
    {
        get => _allData;
        set
        {
            if (value == _allData) return;
            _allData = value;
            OnPropertyChanged();
        }
    }

    private bool _sendAll;

    public bool SendAll
    {
        get => _sendAll;
        set
        {
            if (value == _sendAll) return;
            _sendAll = value;
            OnPropertyChanged();
        }
    }
}
