/*
 * Single WPF window for densitometer input. It shows raw serial text in a terminal and parses it
 * with DensParse. The readings go to ProcessDensities.UpdateDensities, for the value list and
 * process type given by SetValues, and OnAllSet is raised once every value reports AllSet. Input
 * is ignored until SetValues supplies a process type, and again after ClearValues. ComPort and
 * Baud read and write Settings.Default directly, and the window placement is stored there on
 * closing and restored when the window initializes. Hiding keeps the instance, while closing
 * clears it so that Instance builds a new window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using DataValues.Observables;
using DensitometerInput;
using PhotoLabQc.Input;
using PhotoLabQc.Properties;
using Settings = PhotoLabQc.Properties.Settings;

namespace PhotoLabQc.Densitometer;

/// <summary>
/// Interaction logic for Densitometer.xaml
/// </summary>
public sealed partial class Densitometer : INotifyPropertyChanged
{
    #region Initialization

    public event EventHandler OnAllSet;
    public event DensOpen isOpen;
    /// <summary>
    /// Guards the lazy creation in Instance so that two threads cannot each construct a window.
    /// </summary>
    private static readonly object padlock = new();
    /// <summary>
    /// Makes each batch's parse and update run one at a time, since DensParse keeps its leftover
    /// buffer in static state.
    /// </summary>
    private static object DenLock = new();

    private static Densitometer _instance;

    public static Densitometer Instance
    {
        get
        {
            lock (padlock)
            {
                if (_instance is null)
                {
                    _instance = new Densitometer();
                }

                return _instance;
            }
        }
    }

    /// <summary>
    /// Replaced by SetValues and updated in place by UpdateDensities.
    /// </summary>
    private IList<DensitySettingValue> _densitySettingInputValues { get; set; } = new List<DensitySettingValue>();

    private SemaphoreSlim _semaphore = new(1, 1);

    private Densitometer()
    {
        InitializeComponent();
        Closed += Densitometer_Closed;
        // The terminal stays hidden until the toggle button is checked.
        Terminal.Visibility = Visibility.Collapsed;
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        try
        {
            // This string is written by Densitometer_OnClosing. Any failure here is swallowed, so
            // the window keeps its default position.
            var placement = Settings.Default.DensWindowPlacement;
            if (!string.IsNullOrEmpty(placement))
            {
                WindowPlacement.SetPlacement(this, placement);
            }
        }
        catch (Exception)
        {
        }
    }

    public string ComPort
    {
        get => Settings.Default.ComPort;
        set
        {
            // Returning early when the value is unchanged avoids a PropertyChanged. The setting is
            // written to disk only when Settings.Default.Save runs, as it does on closing.
            if (value == Settings.Default.ComPort) return;
            Settings.Default.ComPort = value;
            OnPropertyChanged();
        }
    }

    public string Baud
    {
        get => Settings.Default.Baud;
        set
        {
            if (value == Settings.Default.Baud) return;
            Settings.Default.Baud = value;
            OnPropertyChanged();
        }
    }

    private bool _openPort;

    public bool OpenPort
    {
        get => _openPort;
        set
        {
            if (value == _openPort) return;
            _openPort = value;
            // isOpen handlers run before PropertyChanged is raised.
            OnIsOpen(_openPort);
            OnPropertyChanged();
        }
    }

    public void CloseDense()
    {
        // Hides the window rather than closing it, so the same instance and its state are reused.
        OpenPort = false;
        Hide();
    }

    private void UCDensitometer_OnDataReceived(object sender, string rawData)
    {
        UcDensitometerInputOnDataReceived(sender, rawData);
    }

    public void SetValues(IList<DensitySettingValue> densitySettingInputValues, string processType, ref int currentrow)
    {
        _processType = processType;
        _densitySettingInputValues = densitySettingInputValues;
    }

    public void SetRow(int currentRow)
    {
        // This row is later passed by ref into UpdateDensities, which can move it.
        InputViewData.row = currentRow;
    }

    public void ClearValues()
    {
        _processType = null;
    }

    private string? _processType;

    #endregion


    #region Densitometer Input

    private void UcDensitometerInputOnDataReceived(object sender, string rawData)
    {
        if (_processType == null) return;

        // Raw text reaches the terminal even when it completes no reading.
        Terminal.AddString(rawData);
        {
            lock (DenLock)
            {
                var inputDatas = DensParse.ParseDens(rawData);
                // No complete reading yet. The partial text waits in DensParse for the next batch.
                if (!inputDatas.Any()) return;

                foreach (var data in inputDatas)
                {
                }

                try
                {
                    // The row goes in by ref, so the highlight below uses the row as left by the
                    // update.
                    ProcessDensities.UpdateDensities(_densitySettingInputValues, inputDatas, _processType, ref InputViewData.row);
                    StatusHelper.SetHighlight(null, _densitySettingInputValues, InputViewData.row);

                    // Checked after the update, so the batch that sets the last value fires it.
                    // All is true for an empty list, so OnAllSet then fires on every batch.
                    if (_densitySettingInputValues.All(p => p.AllSet))
                    {
                        OnOnAllSet();
                    }
                }
                catch (Exception)
                {
                    // Errors from the update, from the highlighting or from OnAllSet handlers land
                    // here. The readings of this batch have already left DensParse's buffer, so
                    // they are not processed again.
                    MessageBox.Show("There has been a data input error", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
    }

    #endregion


    #region EventHandlers

    private void ButtonHide_OnClick(object sender, RoutedEventArgs e) => Hide();

    private void Densitometer_OnClosing(object sender, CancelEventArgs e)
    {
        // Top is NaN when the window position was never set, and then no placement is saved.
        if (double.IsNaN(Top))
        {
            return;
        }

        try
        {
            var placement = WindowPlacement.GetPlacement(this);
            Settings.Default.DensWindowPlacement = placement;
            // Also saves ComPort and Baud, since they write to the same Settings.Default.
            Settings.Default.Save();
        }
        catch
        {
        }
    }

    private void Densitometer_Closed(object sender, EventArgs e)
    {
        // The next Instance access constructs a fresh window.
        _instance = null;
    }

    private void OnIsOpen(bool isopen)
    {
        isOpen?.Invoke(this, isopen);
    }

    private void OnOnAllSet()
    {
        OnAllSet?.Invoke(this, EventArgs.Empty);
    }

    private void ToggleButton_OnChecked(object sender, RoutedEventArgs e)
    {
        Terminal.Visibility = Visibility.Visible;
    }

    private void ToggleButton_OnUnchecked(object sender, RoutedEventArgs e)
    {
        Terminal.Visibility = Visibility.Collapsed;
    }

    #endregion


    #region PropertyChanged

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool SetField<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        // Returns false and raises nothing when the value is unchanged, under the type's default
        // equality.
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    #endregion
}
