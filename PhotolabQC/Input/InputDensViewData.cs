using CommonValues;
using CommunityToolkit.Mvvm.ComponentModel;
using DataValues.Extensions;
using DataValues.Interfaces;
using DataValues.Observables;
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.Input;

/// <summary>
/// One tab of the multi-reading window: one reading of the control strip, filled by the
/// densitometer or by hand.
/// </summary>
public partial class InputDensViewData : ObservableObject
{
    public delegate void InputAllSetDel(object sender, bool allSet);

    public Densitometer.Densitometer? _densitometerInput;
    public bool _isAverage;

    public event InputAllSetDel? InputAllSet;

    [ObservableProperty]
    private string _processType = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(AllSet))]
    private IList<DensitySettingValue> _densitySettingInputValues = [];

    public bool AllSet => DensitySettingInputValues.All(p => p.AllSet);

    partial void OnDensitySettingInputValuesChanged(IList<DensitySettingValue> value)
    {
        foreach (var item in value)
        {
            item.PropertyChanged += (_, _) =>
            {
                OnPropertyChanged(nameof(AllSet));
                InputAllSet?.Invoke(this, AllSet);
            };
        }
    }

    /// <summary>
    /// Makes this tab's rows the ones the densitometer fills; the average tab is never filled.
    /// </summary>
    public void SetDensValues()
    {
        if (!_isAverage) _densitometerInput?.SetValues(DensitySettingInputValues, ProcessType, ref InputViewData.row);
    }

    /// <summary>
    /// The row counts from 1, as in InputViewData; the densitometer fills the row's channels in turn.
    /// </summary>
    public void SetCursorPosition(int row, int column)
    {
        if (row < 1)
        {
            return;
        }
        InputViewData.row = row - 1;
        StatusHelper.SetHighlight(_densitometerInput, DensitySettingInputValues, InputViewData.row);
    }

    /// <summary>
    /// A tab given no rows gets the control strip's input rows.
    /// </summary>
    public async Task GetData(Guid controlStripId)
    {
        if (!DensitySettingInputValues.Any())
        {
            DensitySettingInputValues = await ServiceHelper.Services.GetRequiredService<IData>().ControlValuesAsync(controlStripId);
        }
    }

    public void AddDensities2ViewData(IList<DensitySettingValue> densitySettingValues)
    {
        DensitySettingInputValues.Combine(densitySettingValues);
    }
}
