/*
 * Runs the window where a control-strip reading is entered or edited, with InputViewData as its
 * data context. Both public constructors chain to the private one, which wires up the view data.
 * The first records equipment details for a new reading, and the second records a stored result
 * id. On load, the window fetches whichever data applies, then opens the densitometer.
 * InputFinished events from the view data are passed on to the owner. Closing shuts the
 * densitometer and raises a final Exit event.
 */
using System.Windows;
using DataValues.Interfaces;
using PhotoLabQc.ViewData;

namespace PhotoLabQc.Input;

/// <summary>
/// The input window: a control-strip reading of an equipment, entered new or edited from a stored
/// result, hosting InputViewData.
/// </summary>
public partial class Input : Window
{
    private readonly InputViewData _inputViewData = new();
    private readonly EquipmentDetails? _equipmentDetails;
    private readonly Guid? _resultId;

    public event InputFinishedDel? InputFinished;

    private Input(Densitometer.Densitometer? densitometerInput, bool showChart, string labName)
    {
        InitializeComponent();
        DataContext = _inputViewData;
        _inputViewData._densitometerInput = densitometerInput;
        _inputViewData.ShowChart = showChart;
        _inputViewData.LabName = labName;
        // This subscription is removed in Input_OnClosed.
        _inputViewData.InputFinished += InputViewData_InputFinished;
    }

    /// <summary>
    /// A new reading for the equipment.
    /// </summary>
    public Input(EquipmentDetails equipmentDetails, Densitometer.Densitometer? densitometerInput, bool showChart, string labName)
        : this(densitometerInput, showChart, labName)
    {
        _equipmentDetails = equipmentDetails;
    }

    /// <summary>
    /// Edits or deletes the stored result with this id.
    /// </summary>
    public Input(Guid resultId, Densitometer.Densitometer? densitometerInput, string labName)
        : this(densitometerInput, false, labName)
    {
        _resultId = resultId;
    }

    public bool ShowChart => _inputViewData.ShowChart;

    private async void Input_OnLoaded(object sender, RoutedEventArgs e)
    {
        _inputViewData.InputDispatcher = Dispatcher;
        try
        {
            // Only the edit constructor sets _resultId, and only the other constructor sets
            // _equipmentDetails.
            if (_resultId != null)
                await _inputViewData.GetResultsData(_resultId.Value);
            else
                await _inputViewData.GetEquipmentDataAsync(_equipmentDetails!);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Input", MessageBoxButton.OK, MessageBoxImage.Error);
        }
        // This sits after the catch, so the densitometer is opened even when loading failed.
        _inputViewData.DensOpenOrClose(true);
    }

    /// <summary>
    /// Cancel and Delete close this window; the other actions are the owner's to handle.
    /// </summary>
    private void InputViewData_InputFinished(object sender, CloseEventArgs action)
    {
        InputFinished?.Invoke(this, action);
        if (action.closeAction is CloseAction.Cancel or CloseAction.Delete)
            Close();
    }

    private void Input_OnClosed(object? sender, EventArgs e)
    {
        // The handler is detached first, so the view data no longer reaches it. The closing Exit
        // event is raised directly below instead.
        _inputViewData.InputFinished -= InputViewData_InputFinished;
        _inputViewData.DensOpenOrClose(false);
        _inputViewData.CloseInput();
        // This is raised on every close, with the ids the view data holds at that moment.
        InputFinished?.Invoke(this, new CloseEventArgs
        {
            closeAction = CloseAction.Exit, EquipmentId = _inputViewData.EquipmentId, LabName = _inputViewData.LabName, ResultId = _inputViewData.ResultId
        });
    }

    private void UCInputDensities_OnCursorPos(object sender, PositionEventArgs cursoreventargs)
    {
        _inputViewData.SetCursorPosition(cursoreventargs.Row);
    }
}
