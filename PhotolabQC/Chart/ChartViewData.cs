using CommunityToolkit.Mvvm.ComponentModel;
using DataValues.Interfaces;

namespace PhotoLabQc.Chart;

/// <summary>
/// The data of one equipment's QC chart: its stored results turned into one panel per step, the
/// last DataPoints of them.
/// </summary>
public partial class ChartViewData(IData data, IChartData chartData) : ObservableObject
{
    public Guid EquipmentId { get; set; }
    public string LabName { get; set; } = string.Empty;

    [ObservableProperty]
    private bool _isPro;

    [ObservableProperty]
    private int _dataPoints = 10;

    [ObservableProperty]
    private string _saveFolder = string.Empty;

    public QcChart6.ChartData ChartData { get; private set; } = new();

    /// <summary>
    /// False when the equipment has no results to show.
    /// </summary>
    public async Task<bool> LoadData()
    {
        var info = await data.GetEquipmentChartInfo(EquipmentId);
        if (info.Records.Count == 0)
        {
            return false;
        }
        var last = info.Records.Count - 1;
        ChartData = new QcChart6.ChartData
        {
            LabName = LabName,
            Title = $"{LabName} {info.EquipmentName}",
            EqName = info.EquipmentName ?? string.Empty,
            CsName = info.Records[last].ControlStripName,
            ParameterDatas = chartData.GetProcessResults(info.Records, last, DataPoints)
        };
        return true;
    }
}
