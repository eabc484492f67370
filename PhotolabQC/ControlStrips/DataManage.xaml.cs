/*
 * Code-behind that uses the CsViewData resource as its view model, closes itself when that view
 * model raises CloseEvent, and fills the control strip list when the window loads.
 */
using System.Windows;
using CommonValues;
using Microsoft.Extensions.DependencyInjection;

namespace PhotoLabQc.ControlStrips;

public partial class DataManage
{
    private CSViewData csViewData;

    public DataManage()
    {
        InitializeComponent();
        csViewData = (Resources["CsViewData"] as CSViewData)!;
        csViewData.CloseEvent += CsViewData_CloseEvent;
    }

    private void CsViewData_CloseEvent(object? sender, EventArgs e)
    {
        Close();
    }

    private void DataManage_OnLoaded(object sender, RoutedEventArgs e)
    {
        csViewData.AddControlStripsAsync();
    }
}
