/*
 * A window for entering aim values, backed by a CSAimViewData resolved from the service container
 * and given the densitometer. It opens in one of two modes: an existing aim, which may be copied,
 * or a control strip with an optional variant and a code. When it loads, it connects the view
 * data's close event and dispatcher, fetches the data asynchronously, then opens the densitometer
 * and marks the data loaded. A close request from the view data closes the densitometer and then
 * the window. The window's Closed event then raises aimInputFinished with the Close action.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PhotoLabQc.Input;
using PhotoLabQc.ViewData;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace PhotoLabQc.Aims;

/// <summary>
/// Interaction logic for AimInput.xaml
/// </summary>
public partial class AimInput
{
    #region Fields

    private readonly Guid _siteId;
    private readonly PhotoLabQc.Densitometer.Densitometer _densitometerInput;

    private CSAimViewData csAimViewData;

    private readonly Guid? _controlstripId;
    private readonly Guid? _variantId;
    private readonly Guid? _aimId;
    private readonly bool _copyAim;
    private readonly string _code;

    private ILogger _logger;

    #endregion Fields

    #region Constructors

    /// <summary>
    /// Shared setup that both public constructors chain to, so the view data and logger exist
    /// before the mode fields are set.
    /// </summary>
    private AimInput(Guid siteId, PhotoLabQc.Densitometer.Densitometer densitometerInput)
    {
        InitializeComponent();

        csAimViewData = CommonValues.ServiceHelper.Services.GetRequiredService<CSAimViewData>();
        DataContext = csAimViewData;
        _siteId = siteId;

        _densitometerInput = densitometerInput;
        // The view data gets the same densitometer instance so it can open and close it itself.
        csAimViewData._densitometerInput = densitometerInput;
        _logger = CommonValues.ServiceHelper.Services.GetRequiredService<ILogger<AimInput>>();
    }

    /// <summary>
    /// Existing-aim mode: a non-null _aimId makes the loader take the first branch.
    /// </summary>
    public AimInput(Guid siteId, PhotoLabQc.Densitometer.Densitometer densitometerInput, Guid aimId, bool copyAim) : this(siteId, densitometerInput)
    {
        _aimId = aimId;
        _copyAim = copyAim;
    }

    /// <summary>
    /// Control-strip mode: _aimId stays null, so the loader takes the second branch.
    /// </summary>
    public AimInput(Guid siteId, PhotoLabQc.Densitometer.Densitometer densitometerInput, Guid controlstripId, Guid? variantId, string code) : this(siteId, densitometerInput)
    {
        _controlstripId = controlstripId;
        _variantId = variantId;
        _code = code;
    }

    #endregion Constructors

    #region Event handlers

    private void CsAimViewData_OnClose(object sender, bool close)
    {
        // The densitometer is closed before the window closes.
        csAimViewData.DensOpenOrClose(false);
        Close();
    }

    private void AimInput_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The task is not awaited; exceptions inside it are handled by the async method's own try
        // block.
        _ = AimInput_OnLoadedAsync(e);
    }

    private async Task AimInput_OnLoadedAsync(RoutedEventArgs e)
    {
        csAimViewData.AimDispatcher = Dispatcher;
        csAimViewData.OnClose += CsAimViewData_OnClose;
        // LoadedData is false while the fetch runs and is set back to true at the end, whether or
        // not the fetch failed.
        csAimViewData.LoadedData = false;
        try
        {
            // Each public constructor sets only one of the two ids, so only one branch runs.
            if (_aimId != null)
            {
                await csAimViewData.GetData(_siteId, (Guid)_aimId, _copyAim);
            }
            else if (_controlstripId != null)
            {
                // After the fetch, both CsCode and Aim are overwritten with the code passed to the
                // constructor.
                await csAimViewData.GetData(_siteId, (Guid)_controlstripId, _variantId, null);
                csAimViewData.CsCode = _code;
                csAimViewData.Aim = _code;
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while loading aim data.");
            MessageBox.Show("An error occurred while loading aim data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        // This runs after the catch as well, so the densitometer is opened even when loading
        // failed.
        csAimViewData.DensOpenOrClose(true);
        csAimViewData.LoadedData = true;
    }

    private void AimInput_OnClosed(object sender, EventArgs e)
    {
        // Raised on every close, including one started by the view data, and always with
        // CloseAction.Close.
        OnAimInputFinished(new CloseEventArgs { closeAction = PhotoLabQc.Input.CloseAction.Close });
    }

    public event InputFinishedDel aimInputFinished;

    protected virtual void OnAimInputFinished(CloseEventArgs action)
    {
        aimInputFinished?.Invoke(this, action);
    }

    private void UCInputDensities_OnCursorPos(object sender, PositionEventArgs cursoreventargs)
    {
        // Row and column are forwarded as a tuple.
        csAimViewData.SetCursorPosition((cursoreventargs.Row, cursoreventargs.Column));
    }

    #endregion Event handlers
}
