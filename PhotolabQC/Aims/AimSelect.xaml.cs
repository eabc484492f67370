/*
 * A window for selecting, creating or editing an aim, backed by an AimSelectViewData from the
 * service container. The private constructor sets the densitometer and subscribes to the view
 * data's close event. Each public constructor then sets up one mode: by showAll and newAim flags,
 * by control strip with an optional aim source, or by equipment alone for selection. When it
 * loads, it fetches control strip data for SelectedControlStripId and then the aims, logging and
 * showing an error box on failure.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using PhotoLabQc;

namespace PhotoLabQc.Aims;

/// <summary>
/// Interaction logic for AimSelect.xaml
/// </summary>
public partial class AimSelect
{
    #region Fields

    private readonly AimSelectViewData _aimSelectViewData;

    private ILogger<AimSelect> _logger;

    #endregion Fields

    #region Constructors

    private AimSelect(PhotoLabQc.Densitometer.Densitometer densitometerInstance)
    {
        InitializeComponent();
        _logger = CommonValues.ServiceHelper.Services.GetRequiredService<ILogger<AimSelect>>();
        _aimSelectViewData = CommonValues.ServiceHelper.Services.GetRequiredService<AimSelectViewData>();
        DataContext = _aimSelectViewData;
        _aimSelectViewData.DensitometerInput = densitometerInstance;
        // Subscribed here so that every public constructor gets the close handling.
        _aimSelectViewData.OnClose += AimSelectViewData_OnClose;
    }

    public AimSelect(PhotoLabQc.Densitometer.Densitometer densitometerInstance, bool showAll, bool newAim) : this(densitometerInstance)
    {
        if (showAll)
        {
            // GetAims also runs in the Loaded handler, so with showAll the aims are fetched twice.
            _aimSelectViewData.GetAims();
        }
        if (newAim)
        {
            _aimSelectViewData.NewAimSelected = true;
        }
        else
        {
            _aimSelectViewData.EditAimSelected = true;
        }
    }

    public AimSelect(PhotoLabQc.Densitometer.Densitometer densitometerInstance, Guid controlstripId, Guid? aimssourceItem, Guid equipmentId) : this(densitometerInstance)
    {
        _aimSelectViewData.EquipmentId = equipmentId;
        _aimSelectViewData.SelectedControlStripId = controlstripId;
        // With an aim source the window opens in edit mode with that aim preselected; with null it
        // opens in new-aim mode.
        if (aimssourceItem != null)
        {
            _aimSelectViewData.SelectedAimSourceId = aimssourceItem;
            _aimSelectViewData.SelectedFilteredAimId = (Guid)aimssourceItem;
            _aimSelectViewData.EditAimSelected = true;
        }
        else
        {
            _aimSelectViewData.NewAimSelected = true;
        }
        _aimSelectViewData.SelectVisibility = Visibility.Visible;
    }

    public AimSelect(PhotoLabQc.Densitometer.Densitometer densitometerInstance, Guid equipmentId) : this(densitometerInstance)
    {
        // EquipmentId is set before GetAims so the fetch can use it.
        _aimSelectViewData.EquipmentId = equipmentId;
        _aimSelectViewData.SelectAimSelected = true;
        _aimSelectViewData.GetAims();
    }

    private void SelectTab()
    {
    }

    #endregion Constructors

    #region Event handlers

    private void AimSelectViewData_OnClose(object sender, bool close)
    {
        // A false argument leaves the window open.
        if (close)
        {
            Close();
        }
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void AimSelect_OnLoaded(object sender, RoutedEventArgs e)
    {
        _ = AimSelect_OnLoadedAsync(e);
    }

    private async Task AimSelect_OnLoadedAsync(RoutedEventArgs e)
    {
        try
        {
            // Constructors that do not set SelectedControlStripId pass whatever value the view
            // data already holds.
            await _aimSelectViewData.GetControlStripDataAsync(_aimSelectViewData.SelectedControlStripId);
            _aimSelectViewData.GetAims();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "An error occurred while loading aim data.");
            MessageBox.Show("An error occurred while loading aim data.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    #endregion Event handlers
}
