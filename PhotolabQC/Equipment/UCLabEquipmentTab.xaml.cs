/*
 * Control for one lab that sets Header from the lab name. It holds the lab's name, its id, a
 * collection of UCEquipmentDetails controls and two commands as dependency properties for binding.
 * LabParameter is a plain field-backed property, so changes to it raise no notification. The
 * constructor needs the lab name, so this type has no parameterless constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.Equipment;

/// <summary>
/// Interaction logic for UCLabEquipmentTab.xaml
/// </summary>
public partial class UCLabEquipmentTab
{
    public static readonly DependencyProperty LabIdProperty =
        DependencyProperty.Register("LabId", typeof(Guid), typeof(UCLabEquipmentTab), new FrameworkPropertyMetadata(default(Guid)));

    public static readonly DependencyProperty LabNameProperty =
        DependencyProperty.Register("LabName", typeof(string), typeof(UCLabEquipmentTab), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// The default is null, so EquipmentDetails stays null until assigned. A non-null default here
    /// would be one object shared by every instance.
    /// </summary>
    public static readonly DependencyProperty EquipmentDetailsProperty =
        DependencyProperty.Register("EquipmentDetails", typeof(ObservableCollection<UCEquipmentDetails>), typeof(UCLabEquipmentTab), new FrameworkPropertyMetadata(null));

    public static readonly DependencyProperty EquipmentCommandProperty =
    DependencyProperty.Register("EquipmentCommand", typeof(IRelayCommand<object>), typeof(UCLabEquipmentTab), new FrameworkPropertyMetadata(null));

    /// <summary>
    /// No metadata is given, so the default is null.
    /// </summary>
    public static readonly DependencyProperty LabDetailsCommandProperty =
        DependencyProperty.Register("LabDetailsCommand", typeof(IRelayCommand<object>), typeof(UCLabEquipmentTab));

    private KeyValuePair<Guid, string> _labParameter;

    private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Ignores any object that is not this control type.
        if (d is not UCLabEquipmentTab control) return;
        // The cast throws if the new value is not an ObservableCollection of UCEquipmentDetails.
        control.EquipmentDetails = (ObservableCollection<UCEquipmentDetails>)e.NewValue;
    }


    public UCLabEquipmentTab(string labName)
    {
        InitializeComponent();
        // Sets both the displayed header and the LabName dependency property from the same string.
        Header = labName;
        LabName = labName;
        Header = labName;
    }
    public IRelayCommand<object> LabDetailsCommand
    {
        get => (IRelayCommand<object>)GetValue(LabDetailsCommandProperty);
        set => SetValue(LabDetailsCommandProperty, value);
    }

    public string LabName
    {
        get => (string)GetValue(LabNameProperty);
        set => SetValue(LabNameProperty, value);
    }
    public Guid LabId
    {
        get => (Guid)GetValue(LabIdProperty);
        set => SetValue(LabIdProperty, value);
    }
    public IRelayCommand<object> EquipmentCommand
    {
        get => (IRelayCommand<object>)GetValue(EquipmentCommandProperty);
        set => SetValue(EquipmentCommandProperty, value);
    }

    public ObservableCollection<UCEquipmentDetails> EquipmentDetails
    {
        get => (ObservableCollection<UCEquipmentDetails>)GetValue(EquipmentDetailsProperty);
        set => SetValue(EquipmentDetailsProperty, value);
    }
    /// <summary>
    /// Not a dependency property, so bindings to it are not updated when it changes.
    /// </summary>
    public KeyValuePair<Guid, string> LabParameter
    {
        get => _labParameter;
        set => _labParameter = value;
    }
}
