/*
 * Code-behind for a single density input cell: dependency properties carry the displayed value,
 * background brush, read-only flag, column index and a menu command from bindings. When the cell
 * gains focus it raises CellGotFocus with its column. PositionEventArgs carries row and column
 * positions between these controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;

namespace PhotoLabQc.Input
{
    /// <summary>
    /// Interaction logic for UcInput.xaml
    /// </summary>
    public partial class UcInput
    {
        public UcInput()
        {
            InitializeComponent();
        }

        public RelayCommand MenuCommand
        {
            get => (RelayCommand)GetValue(MenuCommandProperty);
            set => SetValue(MenuCommandProperty, value);
        }

       /// <summary>
       /// Uses plain PropertyMetadata, so unlike the other properties here a change does not
       /// request a re-render.
       /// </summary>
       public static readonly DependencyProperty MenuCommandProperty = DependencyProperty.Register(
            nameof(MenuCommand), typeof(RelayCommand), typeof(UcInput), new PropertyMetadata(null));

                public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            nameof(ReadOnly), typeof(bool), typeof(UcInput),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender,
                OnInputModePropertyChanged));

        private static void OnInputModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty DensityValueProperty = DependencyProperty.Register(
            nameof(DensityValue), typeof(string), typeof(UcInput),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BackBrushProperty = DependencyProperty.Register(
            nameof(BackBrush), typeof(Brush), typeof(UcInput),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnBackBrushPropertyChanged));

        private static void OnBackBrushPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Column is the index reported in CellGotFocus and defaults to 0.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.Register(
            nameof(Column), typeof(int), typeof(UcInput),
            new FrameworkPropertyMetadata(0,
                FrameworkPropertyMetadataOptions.AffectsRender, OnColumnPropertyChanged));

        private static void OnColumnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is UcInput ucInput) ucInput.Column = (int)e.NewValue;
        }

        public int Column
        {
            get => (int)GetValue(ColumnProperty);
            set => SetValue(ColumnProperty, value);
        }

        public Brush BackBrush
        {
            get => (Brush)GetValue(BackBrushProperty);
            set => SetValue(BackBrushProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public string DensityValue
        {
            get => (string)GetValue(DensityValueProperty);
            set => SetValue(DensityValueProperty, value);
        }
    
        public event Focus CellGotFocus;

        /// <summary>
        /// Only Column is filled in; Row stays at its default of 0.
        /// </summary>
        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            CellGotFocus?.Invoke(this, new PositionEventArgs { Column = Column });
        }
    }

    /// <summary>
    /// Public fields that default to 0. The handlers shown set Column only on focus, or Row and
    /// Column together on clear.
    /// </summary>
    public class PositionEventArgs : EventArgs
    {
         public int Column;
        public int Row;
    }
}
