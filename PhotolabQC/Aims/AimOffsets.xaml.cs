/*
 * A window whose four view data objects come from its own XAML resources. When it loads, it starts
 * the control strip fetch and hands that same ControlStripsViewData to the other three, so all of
 * them share one control strip source. The button closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Extensions.DependencyInjection;
using PhotoLabQc;

namespace PhotoLabQc.Aims;

/// <summary>
/// Interaction logic for AimOffsets.xaml
/// </summary>
public partial class AimOffsets : Window
{
    #region Fields

    private readonly OffsetsViewData _offsetsViewData;
    private readonly CorrectionFactorsViewData _correctionFactorsViewData;
    private readonly ControlStripsViewData _controlStripsViewData;
    private readonly ReferenceViewData _referenceViewData;

    #endregion Fields

    #region Constructors

    public AimOffsets()
    {
        InitializeComponent();
        // The as casts yield null if a resource key is missing or holds another type.
        _correctionFactorsViewData = Resources["CorrectionFactorsViewData"] as CorrectionFactorsViewData;
        _offsetsViewData = Resources["OffsetsViewData"] as OffsetsViewData;
        _controlStripsViewData = Resources["ControlStripsViewData"] as ControlStripsViewData;
        _referenceViewData = Resources["ReferenceViewData"] as ReferenceViewData;
    }

    #endregion Constructors

    #region Event handlers

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }


    private void AimOffsets_OnLoaded(object sender, RoutedEventArgs e)
    {
        // The fetch is not awaited, so the three objects are linked before it finishes.
        _controlStripsViewData.GetDataAsync();
        _correctionFactorsViewData.controlStripsViewData = _controlStripsViewData;
        _offsetsViewData.controlStripsViewData = _controlStripsViewData;
        _referenceViewData.controlStripsViewData = _controlStripsViewData;
    }

    #endregion Event handlers
}
