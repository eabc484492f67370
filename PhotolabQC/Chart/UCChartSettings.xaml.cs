/*
 * A user control for chart settings. It exposes IsPro, SaveFolder and DataPoints as dependency
 * properties for binding, and offers the DataPoints choices 5 through 15. FolderCommand opens the
 * Windows Forms folder browser at the current SaveFolder and stores the chosen path.
 */
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PhotoLabQc.Chart;

/// <summary>
/// Interaction logic for UCChartSettings.xaml
/// </summary>
public partial class UCChartSettings : UserControl
{
    #region Properties

    public RelayCommand FolderCommand { get; set; }

    #endregion Properties

    #region Constructors

    public UCChartSettings()
    {
        // The command is created before InitializeComponent because FolderCommand raises no change
        // notification, so XAML bindings must find it already set.
        FolderCommand = new RelayCommand(OnFolder, CanFolder);

        InitializeComponent();
    }

    #endregion Constructors

    #region Methods

    private bool CanFolder()
    {
        // The command can always execute.
        return true;
    }

    private void OnFolder()
    {
        var folderDialog = new System.Windows.Forms.FolderBrowserDialog();
        // The dialog starts at the current folder; if it is cancelled, SaveFolder is left
        // unchanged.
        folderDialog.SelectedPath = SaveFolder;
        if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
        {
            SaveFolder = folderDialog.SelectedPath;
        }
    }

    #endregion Methods

    #region Properties

    public bool IsPro
    {
        get { return (bool)GetValue(IsProProperty); }
        set { SetValue(IsProProperty, value); }
    }

    // Using a DependencyProperty as the backing store for IsPro.
    // This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsProProperty =
        DependencyProperty.Register("IsPro", typeof(bool), typeof(UCChartSettings), new PropertyMetadata(false));

    public string SaveFolder
    {
        get { return (string)GetValue(SaveFolderProperty); }
        set { SetValue(SaveFolderProperty, value); }
    }

    // Using a DependencyProperty as the backing store for SaveFolder.
    // This enables animation, styling, binding, etc...
    public static readonly DependencyProperty SaveFolderProperty =
        DependencyProperty.Register("SaveFolder", typeof(string), typeof(UCChartSettings), new PropertyMetadata(null));

    public int DataPoints
    {
        get { return (int)GetValue(DataPointsProperty); }
        set { SetValue(DataPointsProperty, value); }
    }

    /// <summary>
    /// The default of 0 is not one of the DataPointSelections values.
    /// </summary>
    public static readonly DependencyProperty DataPointsProperty =
        DependencyProperty.Register("DataPoints", typeof(int), typeof(UCChartSettings), new PropertyMetadata(0));

    public List<int> DataPointSelections
    {
        get
        {
            // A new list is built on each get: eleven values, 5 to 15 inclusive.
            return new() { 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 };
        }
    }

    #endregion Properties
}
