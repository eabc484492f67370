/*
 * Window that edits labs through the LabsViewData instance in its XAML resources. With a lab id it
 * loads only that lab, and without one it loads all labs. When the view model raises its close
 * event, the window stores the flag in IsUpdated and closes. On Closed it tells the view model to
 * drop its tabs.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace PhotoLabQc.Labs;

/// <summary>
/// Interaction logic for LabDetails.xaml
/// </summary>
public partial class LabDetails : Window
{
    private LabsViewData labsViewData;
    private Guid? _labID;
    public bool IsUpdated;
    public event EventHandler<bool> ItemChanged;

    public LabDetails()
    {
        InitializeComponent();
        // The view model is the instance declared in the window's resources, so the XAML bindings
        // and this code work on the same object.
        labsViewData = this.Resources["LabsViewData"] as LabsViewData;
        labsViewData.CloseEventHandler += LabsViewData_CloseEventHandler;
    }

    private void LabsViewData_CloseEventHandler(object sender, bool e)
    {
        // The flag is true when a lab was added, saved or deleted, so the opener can read
        // IsUpdated after the window closes.
        IsUpdated = e;
        Close();
    }

    /// <summary>
    /// Chains to the parameterless constructor so the resources and close handler are wired before
    /// the id is stored.
    /// </summary>
    public LabDetails(Guid labID) : this()
    {
        _labID = labID;
    }

    private void LabDetails_OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded cannot await; errors are caught and shown inside the async method.
        LabDetails_OnLoadedAsync(e);
    }

    private async Task LabDetails_OnLoadedAsync(RoutedEventArgs e)
    {
        try
        {
            // Returning after loading one lab skips LoadLabsAsync, which would otherwise add a
            // blank new lab when no labs are stored.
            if (_labID != null)
            {
                await labsViewData.LoadLabAsync(_labID.Value);
                return;
            }
            await labsViewData.LoadLabsAsync();

        }
        catch (Exception ex)
        {
            MessageBox.Show("Error " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private void Selector_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    protected virtual void OnItemChanged(bool e)
    {
        ItemChanged?.Invoke(this, e);
    }

    private void LabDetails_OnClosed(object? sender, EventArgs e)
    {
        labsViewData.Removelabs();
    }
}
