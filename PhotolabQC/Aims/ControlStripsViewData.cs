/*
 * Holds the list of control strips shown to the user and the one currently selected. GetDataAsync
 * empties the collection and then refills it from the IData service resolved through
 * ServiceHelper. Any failure during the fetch is logged and reported in a message box. Setting
 * SelectedControlStripItem raises PropertyChanged only when the item really changes, and
 * CorrectionFactorsViewData listens for that to load the strip's data.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DataValues;
using DataValues.Interfaces;
using DataValues.Observables;
using DataValues.Records;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;

namespace PhotoLabQc.Aims;

public sealed class ControlStripsViewData : ObservableObject
{
    ILogger<ControlStripsViewData> _logger;

    public ObservableCollection<ControlStripItem> ControlStrips { get; set; } = new ObservableCollection<ControlStripItem>();

    public ControlStripsViewData()
    {
        _logger = ServiceHelper.Services.GetRequiredService<ILogger<ControlStripsViewData>>();
    }

    public async Task GetDataAsync()
    {
        // Clearing first means that rows from an earlier load never remain, even when the fetch
        // below throws.
        ControlStrips.Clear();

        try
        {
            var dataService = ServiceHelper.Services.GetRequiredService<IData>();
            if (dataService == null) throw new Exception("Data service not available");
            var controlStrips = await dataService.ControlStripsAsync();
            foreach (ControlStripItem controlStrip in controlStrips)
                ControlStrips.Add(controlStrip);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error occurred while fetching control strips data.");
            // The error is shown here and not rethrown, so callers awaiting GetDataAsync see it
            // complete normally.
            System.Windows.MessageBox.Show("Error occurred while fetching control strips data.");
        }
    }

    private ControlStripItem _selectedControlStripItem;
    public ControlStripItem SelectedControlStripItem
    {
        get => _selectedControlStripItem;
        set
        {
            // Reassigning the same item raises no notification, so listeners do not reload data
            // they already hold.
            if (Equals(value, _selectedControlStripItem)) return;
            _selectedControlStripItem = value;
            OnPropertyChanged(nameof(SelectedControlStripItem));
        }
    }
}
