/*
 * Shows one equipment's QC chart. The constructor takes a ChartViewData from the service provider
 * and seeds it from settings. LoadData refreshes that data, copies its chart into the static
 * ChartData, sets the title and redraws VisualHost. A change of DataPoints reloads, and clicks on
 * points open the input window or a comment box, both of which reload afterwards. Saving writes a
 * PNG and raises SaveChartImage, and closing raises InputFinished.
 */
using System.ComponentModel;
using System.Windows;
using CommonValues;
using DataValues;
using DataValues.Interfaces;
using InputBox;
using Microsoft.Extensions.DependencyInjection;
using PhotoLabQc.Properties;
using PhotoLabQc.ViewData;
using QcChart6;

namespace PhotoLabQc.Chart;

/// <summary>
/// The QC chart window of one equipment, drawn by MyVisualHost from the static ChartData.
/// </summary>
public partial class Chart : Window
{
    /// <summary>
    /// Static, so every Chart window shares it and the latest load replaces it.
    /// </summary>
    public static ChartData ChartData = new();

    private readonly ChartViewData _chartViewData;

    public event SaveImageDel? SaveChartImage;
    public event InputFinishedDel? InputFinished;

    public Chart(Guid equipmentId, string labName, bool isPro)
    {
        InitializeComponent();
        _chartViewData = ServiceHelper.Services.GetRequiredService<ChartViewData>();
        _chartViewData.EquipmentId = equipmentId;
        _chartViewData.LabName = labName;
        _chartViewData.IsPro = isPro;
        // Set before the PropertyChanged handler is attached, so these starting values neither
        // load data nor write back to settings.
        _chartViewData.DataPoints = Settings.Default.ChartCount;
        _chartViewData.SaveFolder = Settings.Default.ChartSaveFolder;
        _chartViewData.PropertyChanged += ChartViewData_PropertyChanged;
        DataContext = _chartViewData;
    }

    public short ChartCount => (short)_chartViewData.DataPoints;

    public async Task<bool> LoadData()
    {
        // With no results, the title and the shared chart keep what they held.
        if (!await _chartViewData.LoadData())
        {
            return false;
        }
        ChartData = _chartViewData.ChartData;
        Title = ChartData.Title;
        VisualHost.Refresh();
        return true;
    }

    public async Task GetDataAsync(bool refresh)
    {
        await LoadData();
    }

    private async void ChartViewData_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A new point count reloads with that count; a new folder is copied into the settings.
        if (e.PropertyName == nameof(ChartViewData.DataPoints))
            await LoadData();
        else if (e.PropertyName == nameof(ChartViewData.SaveFolder))
            Settings.Default.ChartSaveFolder = _chartViewData.SaveFolder;
    }

    private async void ButtonRefresh_OnClick(object sender, RoutedEventArgs e) => await LoadData();

    /// <summary>
    /// A point clicked opens the input window on its stored result; the chart is drawn again when
    /// that window closes.
    /// </summary>
    private void VisualHost_OnCallInput(Guid id)
    {
        var input = new Input.Input(id, Main.MainViewData.Densitometer, _chartViewData.LabName);
        input.InputFinished += (_, action) =>
        {
            // Other close actions leave the input window open.
            if (action.closeAction is Input.CloseAction.Close or Input.CloseAction.Chart)
                input.Close();
        };
        // Any close reloads, so edits made in the input window show at once.
        input.Closed += async (_, _) => await LoadData();
        input.Show();
    }

    private async void VisualHost_OnCallComment(Guid id)
    {
        var data = ServiceHelper.Services.GetRequiredService<IData>();
        var inputBox = new InputBox6("Comment", $"Comment of the result of {ChartData.EqName}") { Owner = this };
        // Prefilled with the stored comment, or left empty when there is none.
        inputBox.Input = data.GetComment(id, out _) ?? string.Empty;
        // Reloads only when OK is pressed and the comment was stored.
        if (inputBox.ShowDialog() == true && data.SetComment(id, inputBox.Input))
            await LoadData();
    }

    /// <summary>
    /// Writes the chart as a PNG into the save folder, asking to create a missing folder, and hands
    /// the e-mail details on through SaveChartImage.
    /// </summary>
    private void ButtonSave_OnClick(object sender, RoutedEventArgs e)
    {
        var folder = _chartViewData.SaveFolder;
        if (string.IsNullOrWhiteSpace(folder))
        {
            // An empty folder setting cancels the save with no message.
            return;
        }
        if (!Directory.Exists(folder))
        {
            // Any answer but Yes cancels the save.
            if (MessageBox.Show(string.Format(Properties.Resources.ChartViewData_OnSaveImage__0__does_not_exist__create_, folder), "Save chart",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception ex)
            {
                // Shows the folder and the error message, and nothing is saved.
                MessageBox.Show(string.Format(Properties.Resources.ChartViewData_OnSaveImage__0___Folder_could_not_be_created, folder, ex.Message));
                return;
            }
        }
        // A lab "Lab A" with equipment "P1" gives "Lab A P1.png" in the folder.
        var chartFileName = Path.Combine(folder, $"{ChartData.LabName} {ChartData.EqName}.png");
        var (success, errorMessage) = new QcChart(ChartData).SaveFile(chartFileName, 1200, 900, 55);
        if (!success)
        {
            MessageBox.Show(errorMessage);
            return;
        }
        // The last visible point of the first panel gives the comment and date handed on; both are
        // null when there are no panels or no visible points.
        var lastResult = ChartData.ParameterDatas.FirstOrDefault()?.Datavalues.LastOrDefault(p => !p.Hidden);
        SaveChartImage?.Invoke(this, new SaveImageEventArgs
        {
            FileName = Path.Combine(folder, $"{ChartData.LabName}.xml"),
            ChartFileName = chartFileName,
            subject = $"QC chart {ChartData.LabName}",
            labName = ChartData.LabName,
            labFileName = ChartData.LabName,
            comment = lastResult?.Comment,
            csname = ChartData.CsName,
            equipment = ChartData.EqName,
            lastDate = lastResult?.ChartDateTime.ToString("g")
        });
    }

    private void Chart_OnClosed(object? sender, EventArgs e)
    {
        // Tells the listener which equipment and lab this chart showed as it closes.
        InputFinished?.Invoke(this, new CloseEventArgs
        {
            closeAction = Input.CloseAction.Close, EquipmentId = _chartViewData.EquipmentId, LabName = _chartViewData.LabName
        });
    }
}
