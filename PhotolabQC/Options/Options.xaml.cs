/*
 * Window that shows the options view model passed in and saves all user settings to disk when its
 * Close button is clicked.
 */
using System.Windows;

namespace PhotoLabQc.Options;

/// <summary>
/// Interaction logic for Options.xaml
/// </summary>
public partial class Options : Window
{
    public Options(OptionsViewData vm)
    {
        InitializeComponent();
        DataContext = vm;
    }


    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Properties.Settings.Default.Save();
        Close();
    }
}
