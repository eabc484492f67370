/*
 * User control that carries the details of one piece of equipment as dependency properties, so
 * that bindings can set and observe them. Each CLR property only wraps GetValue and SetValue, so
 * logic placed in those accessors is skipped when WPF sets the value through a binding.
 * ButtonCommand takes an object parameter. ChartParameter, AimParameter and InputParameter pair
 * this control with the strings "Chart", "Aim" or "Input", which gives a single command both the
 * control and the chosen action.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.Equipment;

/// <summary>
/// Interaction logic for UCEquipmentDetails.xaml
/// </summary>
public partial class UCEquipmentDetails
{
    /// <summary>
    /// The registered name must equal the wrapper property name for bindings by name to resolve.
    /// The default is null.
    /// </summary>
    public static readonly DependencyProperty ButtonCommandProperty =
        DependencyProperty.Register("ButtonCommand", typeof(IRelayCommand<object>), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// The default is Guid.Empty.
    /// </summary>
    public static readonly DependencyProperty EquipmentIdProperty =
        DependencyProperty.Register("EquipmentId", typeof(Guid)!, typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(default(Guid)));

    public static readonly DependencyProperty EquipmentNameProperty =
        DependencyProperty.Register("EquipmentName", typeof(string), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty EquipmentTypeProperty =
        DependencyProperty.Register("EquipmentType", typeof(string), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty AimProperty =
        DependencyProperty.Register("Aim", typeof(string), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty StatusProperty =
        DependencyProperty.Register("Status", typeof(byte?), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// The default must be a boxed int to match typeof(int): a literal 0L or 0.0 would make
    /// Register throw.
    /// </summary>
    public static readonly DependencyProperty CountProperty =
        DependencyProperty.Register("Count", typeof(int), typeof(UCEquipmentDetails), new FrameworkPropertyMetadata(0));

    /// <summary>
    /// No metadata is given, so the default is null for DateTime?.
    /// </summary>
    public static readonly DependencyProperty LastDateTimeProperty =
        DependencyProperty.Register("LastDateTime", typeof(DateTime?), typeof(UCEquipmentDetails));

    public UCEquipmentDetails()
    {
        InitializeComponent();
    }


    public DateTime? LastDateTime
    {
        get => (DateTime?)GetValue(LastDateTimeProperty);
        set => SetValue(LastDateTimeProperty, value);
    }
    
    public IRelayCommand<object> ButtonCommand
    {
        get => (IRelayCommand<object>)GetValue(ButtonCommandProperty);
        set => SetValue(ButtonCommandProperty, value);
    }

    public Guid EquipmentId
    {
        get => (Guid)GetValue(EquipmentIdProperty);
        set => SetValue(EquipmentIdProperty, value);
    }

    public string EquipmentName
    {
        get => (string)GetValue(EquipmentNameProperty);
        set => SetValue(EquipmentNameProperty, value);
    }

    public string EquipmentType
    {
        get => (string)GetValue(EquipmentTypeProperty);
        set => SetValue(EquipmentTypeProperty, value);
    }

    public string Aim
    {
        get => (string)GetValue(AimProperty);
        set => SetValue(AimProperty, value);
    }

    public byte? Status
    {
        get => (byte?)GetValue(StatusProperty);
        set => SetValue(StatusProperty, value);
    }

    public int Count
    {
        get => (int)GetValue(CountProperty);
        set => SetValue(CountProperty, value);
    }

    /// <summary>
    /// Each read builds a new struct value. Two reads give equal pairs that hold the same control
    /// and string.
    /// </summary>
    public KeyValuePair<UCEquipmentDetails,string> ChartParameter => new (this, "Chart");
    public KeyValuePair<UCEquipmentDetails,string> AimParameter => new (this, "Aim");
    public KeyValuePair<UCEquipmentDetails,string> InputParameter => new (this, "Input");
}
