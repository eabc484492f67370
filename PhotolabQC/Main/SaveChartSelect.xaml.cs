/*
 * Dialog shown when a chart file name is chosen, with Cancel, Overwrite and Add choices from its
 * view model. Cancel reports false. Overwrite deletes the file and reports true. Add reports true
 * without deleting. The window turns the reported value into its DialogResult.
 */
using System;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.Main;

/// <summary>
/// Interaction logic for SaveChartSelect.xaml
/// </summary>
public partial class SaveChartSelect : Window
{
    private SaveChartViewData saveChartViewData;
    private string _fileName;

    public SaveChartSelect(string fileName)
    {
        InitializeComponent();
        _fileName = fileName;
        saveChartViewData = this.Resources["SaveChartViewData"] as SaveChartViewData;
        saveChartViewData.CloseEvent += SaveChartViewData_CloseEvent;
        saveChartViewData.FileName = fileName;
    }

    private void SaveChartViewData_CloseEvent(object sender, bool? e)
    {
        // Assigning true or false to DialogResult closes a dialog opened with ShowDialog; null
        // does not, so that case calls Close.
        DialogResult = e;
        if (!e.HasValue)
        {
            Close();
        }
    }
}

public partial class SaveChartViewData : ObservableObject
{
    /// <summary>
    /// The toolkit generates the public FileName property from this field.
    /// </summary>
    [ObservableProperty]
    private string _fileName;

    public event EventHandler<bool?> CloseEvent;

    [RelayCommand]
    public void Cancel()
    {
        CloseEvent?.Invoke(this, false);
    }

    [RelayCommand]
    public void Overwrite()
    {
        // File.Delete does not throw if the file is already absent.
        System.IO.File.Delete(FileName);
        CloseEvent?.Invoke(this, true);
    }

    [RelayCommand]
    public void Add()
    {
        // Reports the same true as Overwrite but leaves the existing file in place.
        CloseEvent?.Invoke(this, true);
    }
}
