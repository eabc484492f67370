/*
 * Window that holds the progress list box. Its constructor publishes the list box through a static
 * field, so PostDataViewData can scroll new entries into view.
 */
using System.Windows;
using System.Windows.Controls;
using PhotoLabQc.DataTransfer;

namespace PhotoLabQc.SendData;

/// <summary>
///     Interaction logic for PostData.xaml
/// </summary>
public partial class PostData
{
    public static ListBox listBoxProgress;

    public PostData()
    {
        InitializeComponent();
        listBoxProgress = ListBoxProgress;
    }

    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
