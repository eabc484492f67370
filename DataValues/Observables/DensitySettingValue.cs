/*
 * Holds one control-strip step for a grid row, with each channel kept as text and as a decimal.
 * Setting either side rewrites the other and raises change notices for both and for AllSet. A
 * BrushStatus per channel colours the cell, and AllSet leaves Disabled channels out. The copy
 * constructor carries the step, parameter, values and brushes, while Clear empties only the
 * values, so copying then clearing gives an empty row with the same disabled channels.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace DataValues.Observables;

/// <summary>
/// One control-strip step as shown in a grid row: each density is held as the text that the
/// densitometer or a cell writes and as a number, kept in step both ways.
/// </summary>
public class DensitySettingValue : INotifyPropertyChanged
{
    /// <summary>
    /// Each number field has a text twin; SetValue and SetText write the pair together, so the two
    /// stay matched without calling each other's property.
    /// </summary>
    private decimal? _rDensityValue, _gDensityValue, _bDensityValue, _dDensityValue;
    private string? _rDensity, _gDensity, _bDensity, _dDensity;
    private BrushStatus _backBrushRed, _backBrushGrn, _backBrushBlu, _backBrushDen;
    private bool _isHighlighted;

    public event PropertyChangedEventHandler? PropertyChanged;

    public DensitySettingValue()
    {
    }

    public DensitySettingValue(short step, string? parameter)
    {
        Step = step;
        Parameter = parameter;
    }

    /// <summary>
    /// Stored values: a channel stored without a value is one the strip does not use, so it is
    /// Disabled.
    /// </summary>
    public DensitySettingValue(short step, decimal? red, decimal? green, decimal? blue, decimal? density)
    {
        Step = step;
        // Set through the properties so the text forms are filled too: a red of 1.5 gives RDensity
        // "1.50".
        RDensityValue = red;
        GDensityValue = green;
        BDensityValue = blue;
        DDensityValue = density;
        _backBrushRed = red == null ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushGrn = green == null ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushBlu = blue == null ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushDen = density == null ? BrushStatus.Disabled : BrushStatus.Blank;
    }

    /// <summary>
    /// The channel strings are the control strip's input flags or formulas: a channel without one
    /// is Disabled.
    /// </summary>
    public DensitySettingValue(short step, string? parameter, string? red, string? green, string? blue, string? density)
        : this(step, parameter)
    {
        // A flag of only spaces counts as none and disables the channel.
        _backBrushRed = string.IsNullOrWhiteSpace(red) ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushGrn = string.IsNullOrWhiteSpace(green) ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushBlu = string.IsNullOrWhiteSpace(blue) ? BrushStatus.Disabled : BrushStatus.Blank;
        _backBrushDen = string.IsNullOrWhiteSpace(density) ? BrushStatus.Disabled : BrushStatus.Blank;
    }

    public DensitySettingValue(DensitySettingValue source)
        : this(source.Step, source.Parameter)
    {
        // Only the numbers are carried and the text is rebuilt from them, so a source text that
        // did not parse, whose number is null, is not copied; IsHighlighted starts false.
        RDensityValue = source.RDensityValue;
        GDensityValue = source.GDensityValue;
        BDensityValue = source.BDensityValue;
        DDensityValue = source.DDensityValue;
        _backBrushRed = source.BackBrushRed;
        _backBrushGrn = source.BackBrushGrn;
        _backBrushBlu = source.BackBrushBlu;
        _backBrushDen = source.BackBrushDen;
    }

    public short Step { get; set; }
    public string? Parameter { get; set; }

    /// <summary>
    /// The text shows the value to two places in invariant culture while the number keeps full
    /// precision: 1.456 shows as "1.46".
    /// </summary>
    public decimal? RDensityValue { get => _rDensityValue; set => SetValue(ref _rDensityValue, ref _rDensity, value, nameof(RDensity)); }
    public decimal? GDensityValue { get => _gDensityValue; set => SetValue(ref _gDensityValue, ref _gDensity, value, nameof(GDensity)); }
    public decimal? BDensityValue { get => _bDensityValue; set => SetValue(ref _bDensityValue, ref _bDensity, value, nameof(BDensity)); }
    public decimal? DDensityValue { get => _dDensityValue; set => SetValue(ref _dDensityValue, ref _dDensity, value, nameof(DDensity)); }

    /// <summary>
    /// Text is parsed with the invariant culture and float style, so "1.25" and "1.2e0" parse,
    /// while "1,25" is kept as text but leaves the number null and the channel unset for AllSet.
    /// </summary>
    public string? RDensity { get => _rDensity; set => SetText(ref _rDensity, ref _rDensityValue, value, nameof(RDensityValue)); }
    public string? GDensity { get => _gDensity; set => SetText(ref _gDensity, ref _gDensityValue, value, nameof(GDensityValue)); }
    public string? BDensity { get => _bDensity; set => SetText(ref _bDensity, ref _bDensityValue, value, nameof(BDensityValue)); }
    public string? DDensity { get => _dDensity; set => SetText(ref _dDensity, ref _dDensityValue, value, nameof(DDensityValue)); }

    /// <summary>
    /// A brush change raises AllSet too, since making a channel Disabled can complete the row.
    /// </summary>
    public BrushStatus BackBrushRed { get => _backBrushRed; set => Set(ref _backBrushRed, value); }
    public BrushStatus BackBrushGrn { get => _backBrushGrn; set => Set(ref _backBrushGrn, value); }
    public BrushStatus BackBrushBlu { get => _backBrushBlu; set => Set(ref _backBrushBlu, value); }
    public BrushStatus BackBrushDen { get => _backBrushDen; set => Set(ref _backBrushDen, value); }

    public bool IsHighlighted { get => _isHighlighted; set => Set(ref _isHighlighted, value); }

    /// <summary>
    /// Every channel that is not Disabled holds a value.
    /// </summary>
    public bool AllSet => (BackBrushRed == BrushStatus.Disabled || RDensityValue != null)
                          && (BackBrushGrn == BrushStatus.Disabled || GDensityValue != null)
                          && (BackBrushBlu == BrushStatus.Disabled || BDensityValue != null)
                          && (BackBrushDen == BrushStatus.Disabled || DDensityValue != null);

    /// <summary>
    /// The Dmin (base) step, named so by the control strip.
    /// </summary>
    public bool IsDMin => Parameter?.Contains("min", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Built fresh on every read, in DensityReading's blue-first argument order, so later edits to
    /// this row do not reach a reading already taken.
    /// </summary>
    public DensityReading DensityReading => new(BDensityValue, GDensityValue, RDensityValue, DDensityValue) { Step = Step };

    public void Clear()
    {
        // Goes through the setters, so each text is emptied and notices are raised; brushes and
        // highlight stay.
        RDensityValue = null;
        GDensityValue = null;
        BDensityValue = null;
        DDensityValue = null;
    }

    private void SetValue(ref decimal? field, ref string? text, decimal? value, string textName, [CallerMemberName] string? name = null)
    {
        // Decimal equality ignores scale, so setting 1.00 over 1.0 changes nothing, and typed text
        // "1.0" stays as typed.
        if (field == value) return;
        field = value;
        text = value?.ToString("0.00", CultureInfo.InvariantCulture);
        // The name comes from CallerMemberName, so setting RDensityValue raises RDensityValue,
        // RDensity and AllSet in that order.
        Changed(name, textName, nameof(AllSet));
    }

    private void SetText(ref string? field, ref decimal? number, string? value, string valueName, [CallerMemberName] string? name = null)
    {
        // A changed string always reparses, and the number field is written directly so that
        // SetValue does not rewrite the text just typed.
        if (field == value) return;
        field = value;
        number = decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var parsed) ? parsed : null;
        Changed(name, valueName, nameof(AllSet));
    }

    private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return;
        field = value;
        Changed(name, nameof(AllSet));
    }

    private void Changed(params string?[] names)
    {
        foreach (var name in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
