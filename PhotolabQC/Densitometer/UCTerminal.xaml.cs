/*
 * Text box wrapper whose clear and append methods queue their edits on the control's dispatcher,
 * so they may be called from non-UI threads; the edits run later, in queue order.
 */
using System;
using System.Windows.Controls;

namespace PhotoLabQc.Densitometer;

/// <summary>
/// Interaction logic for ucTerminal.xaml
/// </summary>
public partial class UCTerminal : UserControl
{
    public UCTerminal()
    {
        InitializeComponent();
    }

    public void ClearString()
    {
        Dispatcher.InvokeAsync(() =>
        {
            TextBoxData.Text = String.Empty;
        });
    }

    public void AddString(string data)
    {
        Dispatcher.InvokeAsync(() =>
        {
            TextBoxData.Text += data;
        });
    }
}
