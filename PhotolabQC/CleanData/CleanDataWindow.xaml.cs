/*
 * Code-behind that takes the CleanDataViewData instance declared in the window's resources and
 * forwards Loaded to it, passing itself as sender so the view model can reach the grids and close
 * the window.
 */
using System.Windows;
using System.Windows.Input;

namespace PhotoLabQc.CleanData;

public partial class CleanDataWindow
{
    private readonly CleanDataViewData cleanDataViewData;

    public CleanDataWindow()
    {
        InitializeComponent();
        cleanDataViewData = Resources["CleanDataViewData"] as CleanDataViewData;
    }


    public void SelectAllResults_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        dataGridResults.SelectAll();
    }

    private void SelectAllAims_Executed(object sender, ExecutedRoutedEventArgs e)
    {
        dataGridAims.SelectAll();
    }

    private void CleanDataWindow_OnLoaded(object sender, RoutedEventArgs e)
    {
        cleanDataViewData.CleanDataWindow_OnLoaded(this, e);
    }
}
