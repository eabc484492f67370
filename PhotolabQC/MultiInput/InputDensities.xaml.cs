using System.Windows.Controls;
using DataValues.Observables;
using PhotoLabQc.ViewData;

namespace PhotoLabQc.MultiInput;

/// <summary>
/// Interaction logic for InputDensities.xaml
/// </summary>
public partial class InputDensities
{
    

    public InputDensities(Densitometer.Densitometer densitometerInput,
        IList<DensitySettingValue> inputDensitySettingValues, Guid controlStripId,
        string processType)
    {
        InitializeComponent();
        // The view data is the instance declared in the XAML resources, so the null-forgiving
        // access depends on that resource key staying in place.
        var viewData = Resources["InputDensitiesViewData"] as InputDensitiesViewData;

        viewData!.InputDispatcher = Dispatcher;
        viewData.DensitometerInput = densitometerInput;
        viewData.ControlStripId = controlStripId;
        viewData.InputDensitySettings = inputDensitySettingValues;
        viewData.ProcessType = processType;

        // Opens the first tab on a copy of the caller's values, so, as in every other tab, edits
        // reach the caller's settings only through Enter.
        viewData.AddTab(inputDensitySettingValues.Select(p => new DensitySettingValue(p)).ToList(), 0);
        
    }

    private void ButtonClose_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        // Subscribers are notified after the window has closed.
        Close();
        OnInputFinished(new CloseEventArgs());
    }

    public event InputFinishedDel? InputFinished;

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        _ = e.Source as TabControl;
    }

    protected virtual void OnInputFinished(CloseEventArgs action)
    {
        InputFinished?.Invoke(this, action);
    }
}
