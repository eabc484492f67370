/*
 * Code-behind for a table of density rows: dependency properties carry the row list, labels and
 * process type from bindings. A single context-menu command handles clear, copy, paste and invert,
 * chosen by its string parameter. Copy puts both a text table and a typed array of readings on the
 * clipboard, and paste accepts only that typed array, and only when its length equals the row
 * count. Row clicks from a child element and the clear action are raised through CursorPos with
 * this control as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using DataValues.Extensions;
using DataValues.Observables;

namespace PhotoLabQc.Input
{
    /// <summary>
    /// Interaction logic for UCInputDensities.xaml
    /// </summary>
    public sealed partial class UCInputDensities
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            nameof(Header), typeof(string), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CodeProperty = DependencyProperty.Register(
            nameof(Code), typeof(string), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CsNameProperty =
            DependencyProperty.Register(nameof(CsName), typeof(string), typeof(UCInputDensities),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty VariantNameProperty = DependencyProperty.Register(
            nameof(VariantName), typeof(string), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty ReadOnlyProperty = DependencyProperty.Register(
            nameof(ReadOnly), typeof(bool), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Changing the row list or the process type requests a re-render.
        /// </summary>
        public static readonly DependencyProperty DensitySettingValuesProperty = DependencyProperty.Register(
            nameof(DensitySettingValues), typeof(IList<DensitySettingValue>), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ProcessTypeProperty = DependencyProperty.Register(
            nameof(ProcessType), typeof(string), typeof(UCInputDensities),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public UCInputDensities()
        {
            InitializeComponent();
            // One command serves every menu item; the item's parameter string picks the action in
            // OnContext.
            ContextMenuCommand = new RelayCommand<object>((OnContext));
        }

        public IRelayCommand<object> ContextMenuCommand { get; set; }

        private void OnContext(object obj)
        {
            // A non-string parameter, or any string other than the four handled here, does
            // nothing.
            switch (obj as string)
            {
                // Clear empties every row and then reports a cursor position of row 1, column 0 to
                // listeners.
                case "clear":
                foreach (var densitySettingValue in DensitySettingValues) densitySettingValue.Clear();
                CursorPos?.Invoke(this, new PositionEventArgs { Row = 1, Column = 0 });
                break;

                case "copy":
                    // SetData stores the typed array under its type's full name, which is the
                    // format paste looks for, while the text form allows pasting as plain text.
                    var strData = DensitySettingValues.Select(p => p.DensityReading).ToArray();
                    var data = new DataObject();
                    data.SetText(GetText());

                    data.SetData(strData);
                    Clipboard.SetDataObject(data);
                    break;

                case "paste":
                    var pasteData = Clipboard.GetDataObject();
                    if (pasteData == null)
                        break;
                    // This format name has to match the one DataObject.SetData gave the copied
                    // array, which is the array type's full name.
                    var format = typeof(DensityReading[]).FullName;
                    if (!pasteData.GetDataPresent(format))
                        break;

                    // Data of another type, or an array whose length differs from the row count,
                    // leaves the rows unchanged and shows a message; a matching array is handed to
                    // Combine.
                    if (pasteData.GetData(format) is DensityReading[] dr && dr.Length == DensitySettingValues.Count)
                        DensitySettingValues.Combine(dr);
                    else
                        MessageBox.Show("Data does not match", "Paste", MessageBoxButton.OK, MessageBoxImage.Information);
                    break;

                case "invert":
                    // Inverts unconditionally, unlike the automatic path after input, which first
                    // checks where the IsDMin row falls.
                    ProcessDensities.InvertDensities(DensitySettingValues);
                    break;

    
            }
           }

        /// <summary>
        /// Builds the plain-text form: a title line from Header, VariantName and Code, a column
        /// line, then one comma-separated line per row in density, red, green, blue order.
        /// </summary>
        private string GetText()
        {
            var stb = new StringBuilder();
            stb.AppendLine($"{Header} {VariantName} {Code} ");
            stb.AppendLine("Parameter,Dens,Red,Green,Blue");
            foreach (var densitySettingValue in DensitySettingValues)
                stb.AppendLine(
                    $"{densitySettingValue.Parameter},{densitySettingValue.DDensity},{densitySettingValue.RDensity},{densitySettingValue.GDensity},{densitySettingValue.BDensity}");
            return stb.ToString();
        }

        public string Header
        {
            get => (string)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public string Code
        {
            get => (string)GetValue(CodeProperty);
            set => SetValue(CodeProperty, value);
        }

        public string CsName
        {
            get => (string)GetValue(CsNameProperty);
            set => SetValue(CsNameProperty, value);
        }

        public string VariantName
        {
            get => (string)GetValue(VariantNameProperty);
            set => SetValue(VariantNameProperty, value);
        }

        public string ProcessType
        {
            get => (string)GetValue(ProcessTypeProperty);
            set => SetValue(ProcessTypeProperty, value);
        }

        public bool ReadOnly
        {
            get => (bool)GetValue(ReadOnlyProperty);
            set => SetValue(ReadOnlyProperty, value);
        }

        public IList<DensitySettingValue> DensitySettingValues
        {
            get => (IList<DensitySettingValue>)GetValue(DensitySettingValuesProperty);
            set => SetValue(DensitySettingValuesProperty, value);
        }

        public event Focus CursorPos;

        /// <summary>
        /// Re-raises the row click with this control as sender, passing the position unchanged.
        /// </summary>
        private void UcRgb_OnMouseRowClick(object sender, PositionEventArgs e)
        {
            CursorPos?.Invoke(this, e);
        }
    }
}
