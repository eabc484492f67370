/*
 * User control whose dependency properties let XAML bind one row of colour readings. A row has a
 * parameter name, four density strings (R, G, B, D), a BrushStatus for each of those four
 * channels, a Step number, a process type, and read-only and highlight flags. The inner input
 * control reports mouse clicks to UcInput_OnmouseClick. That handler overwrites the event's row
 * with this control's Step and re-raises it as MouseRowClick. A parent that holds many of these
 * rows can then tell which step was clicked without knowing where inside the row the click landed.
 */
using System.Windows;
using DataValues.Observables;
using PhotoLabQc.Input;

namespace PhotoLabQc.UserControls;

/// <summary>
///     Interaction logic for UcRgb.xaml
/// </summary>
public partial class UcRgb
{
    /// <summary>
    /// AffectsRender on this and the following registrations makes any change re-render the
    /// control. The defaults are false, BrushStatus.None, null strings and zero.
    /// </summary>
    public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register("ReadOnly",
        typeof(bool), typeof(UcRgb),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// One BrushStatus per channel sets that channel's background state independently of the
    /// others.
    /// </summary>
    public static readonly DependencyProperty BackBrushRedProperty = DependencyProperty.Register("BackBrushRed",
        typeof(BrushStatus), typeof(UcRgb),
        new FrameworkPropertyMetadata(BrushStatus.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty BackBrushGrnProperty = DependencyProperty.Register("BackBrushGrn",
        typeof(BrushStatus), typeof(UcRgb),
        new FrameworkPropertyMetadata(BrushStatus.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty BackBrushBluProperty = DependencyProperty.Register("BackBrushBlu",
        typeof(BrushStatus), typeof(UcRgb),
        new FrameworkPropertyMetadata(BrushStatus.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty BackBrushDenProperty = DependencyProperty.Register("BackBrushDen",
        typeof(BrushStatus), typeof(UcRgb),
        new FrameworkPropertyMetadata(BrushStatus.None, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ParameterNameProperty = DependencyProperty.Register("ParameterName",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Densities are held as strings, so the control shows whatever text it is given without
    /// parsing it.
    /// </summary>
    public static readonly DependencyProperty RDensityProperty = DependencyProperty.Register("RDensity",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty GDensityProperty = DependencyProperty.Register("GDensity",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty BDensityProperty = DependencyProperty.Register("BDensity",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty DDensityProperty = DependencyProperty.Register("DDensity",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Typed as short, so a binding must supply a short; this value becomes the row of every click
    /// event the control raises.
    /// </summary>
    public static readonly DependencyProperty StepProperty = DependencyProperty.Register("Step",
        typeof(short), typeof(UcRgb),
        new FrameworkPropertyMetadata((short)0, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty ProcessTypeProperty = DependencyProperty.Register("ProcessType",
        typeof(string), typeof(UcRgb),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Unlike the others it uses plain PropertyMetadata, so changing it does not by itself request
    /// a re-render.
    /// </summary>
    public static readonly DependencyProperty IsHighlightedProperty = DependencyProperty.Register("IsHighlighted",
        typeof(bool), typeof(UcRgb), new PropertyMetadata(false));

    public UcRgb()
    {
        InitializeComponent();
    }

    /// <summary>
    /// These CLR wrappers only call GetValue and SetValue. Bindings and styles set the dependency
    /// property directly and bypass them, so logic added inside a setter would not run for bound
    /// values.
    /// </summary>
    public bool IsHighlighted
    {
        get => (bool)GetValue(IsHighlightedProperty);
        set => SetValue(IsHighlightedProperty, value);
    }

    public string ProcessType
    {
        get => (string)GetValue(ProcessTypeProperty);
        set => SetValue(ProcessTypeProperty, value);
    }

    public short Step
    {
        get => (short)GetValue(StepProperty);
        set => SetValue(StepProperty, value);
    }

    public bool ReadOnly
    {
        get => (bool)GetValue(ReadOnlyProperty);
        set => SetValue(ReadOnlyProperty, value);
    }

    public BrushStatus BackBrushRed
    {
        get => (BrushStatus)GetValue(BackBrushRedProperty);
        set => SetValue(BackBrushRedProperty, value);
    }

    public BrushStatus BackBrushGrn
    {
        get => (BrushStatus)GetValue(BackBrushGrnProperty);
        set => SetValue(BackBrushGrnProperty, value);
    }

    public BrushStatus BackBrushBlu
    {
        get => (BrushStatus)GetValue(BackBrushBluProperty);
        set => SetValue(BackBrushBluProperty, value);
    }

    public BrushStatus BackBrushDen
    {
        get => (BrushStatus)GetValue(BackBrushDenProperty);
        set => SetValue(BackBrushDenProperty, value);
    }

    public string ParameterName
    {
        get => (string)GetValue(ParameterNameProperty);
        set => SetValue(ParameterNameProperty, value);
    }

    public string RDensity
    {
        get => (string)GetValue(RDensityProperty);
        set => SetValue(RDensityProperty, value);
    }

    public string GDensity
    {
        get => (string)GetValue(GDensityProperty);
        set => SetValue(GDensityProperty, value);
    }

    public string BDensity
    {
        get => (string)GetValue(BDensityProperty);
        set => SetValue(BDensityProperty, value);
    }

    public string DDensity
    {
        get => (string)GetValue(DDensityProperty);
        set => SetValue(DDensityProperty, value);
    }

    /// <summary>
    /// Raised with the same event arguments the inner control supplied, after their row has been
    /// replaced.
    /// </summary>
    public event Focus MouseRowClick;

    private void UcInput_OnmouseClick(object sender, PositionEventArgs positionEventArgs)
    {
        // Example: a row whose Step is 3 always reports Row 3, whichever part of it was clicked.
        positionEventArgs.Row = Step;
        // With no subscriber the click is dropped silently.
        MouseRowClick?.Invoke(this, positionEventArgs);
    }
}
