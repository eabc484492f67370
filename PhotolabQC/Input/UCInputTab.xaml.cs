using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using DataValues.Observables;
using InputBox;
using PhotoLabQc.Densitometer;

namespace PhotoLabQc.Input;

/// <summary>
/// Interaction logic for UCInputTab.xaml
/// </summary>
public partial class UCInputTab : TabItem
{
    public readonly InputDensViewData InputDensViewData;
    private Guid _controlStripId;
    public readonly bool IsAverage;

    public event InputDensViewData.InputAllSetDel? InputTabAllSet;

    IList<DensitySettingValue> _densitySettingValues = new List<DensitySettingValue>();

    /// <summary>
    /// Shared setup for the public constructor: the view data comes from the XAML resource, so
    /// InitializeComponent must run before the lookup or Resources holds nothing.
    /// </summary>
    private UCInputTab(Densitometer.Densitometer densitometerInput)
    {
        InitializeComponent();

        InputDensViewData = (InputDensViewData)Resources["InputDensViewData"];
        InputDensViewData._densitometerInput = densitometerInput;
    }

    public UCInputTab(
        Densitometer.Densitometer densitometerInput,
        Guid controlStripId,
        string processType,
        IList<DensitySettingValue> densitySettingValues,
        string header,
        int row,
        bool isAverage = false)
        : this(densitometerInput)
    {
        _controlStripId = controlStripId;
        _densitySettingValues = densitySettingValues;
        // Order matters: ProcessType has to be in place before DensitySettingInputValues is
        // assigned, as the existing note says.
        InputDensViewData.ProcessType = processType; // must be set before DensitySettingValues so PsColorBlank can determine if Black is K or C
        InputDensViewData.DensitySettingInputValues = densitySettingValues;
        Header = header;
        IsAverage = isAverage;
        InputDensViewData._isAverage = isAverage;
        // Subscribe before SetDensValues so an all-set state raised during that call still reaches
        // InputTabAllSet listeners.
        InputDensViewData.InputAllSet += InputDensViewData_InputAllSet;
        InputDensViewData.SetDensValues();
    }

    private void UCKPaper_OnCursorPos(object sender, PositionEventArgs cursoreventargs)
    {
        InputDensViewData.SetCursorPosition(cursoreventargs.Row, cursoreventargs.Column);
    }

    /// <summary>
    /// Event handler for the InputAllSet event from the InputDensViewData
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="allSet">true if all values are SET</param>
    private void InputDensViewData_InputAllSet(object sender, bool allSet)
    {
        OnInputTabAllSet(allSet);
    }

    private void UCInputTab_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Fire-and-forget: Loaded cannot await, so an exception in the async part is not observed
        // here.
        _ = UCInputTab_OnLoadedAsync(e);
    }

    private async Task UCInputTab_OnLoadedAsync(RoutedEventArgs e)
    {
        // Data for the control strip must load before the densities are added, or the added values
        // have nothing to land on.
        await InputDensViewData.GetData(_controlStripId);
        // Loaded runs again whenever the tab is shown, so the stored densitySettingValues are
        // applied again each time.
        InputDensViewData.AddDensities2ViewData(_densitySettingValues); // every time the input window is shown, these values are input
    }

    /// <summary>
    /// Send the event message
    /// </summary>
    /// <param name="allset">true if all data SET</param>
    protected virtual void OnInputTabAllSet(bool allset)
    {
        // Raised with this tab as sender so a listener can tell which tab became complete.
        InputTabAllSet?.Invoke(this, allset);
    }
}
