/*
 * Lets XAML bind an ICommand to any Selector, such as a ListBox or ComboBox, so each selection
 * change runs the command with the new SelectedItem. Setting the attached Command property hooks
 * the selector's SelectionChanged event, and the handler reads the command back from that same
 * selector on every change.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PhotoLabQc.NotifyAsync;

public static class SelectionChangedBehavior
{
    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.RegisterAttached(
            "Command",
            typeof(ICommand),
            typeof(SelectionChangedBehavior),
            new PropertyMetadata(null, OnCommandChanged));

    public static void SetCommand(DependencyObject obj, ICommand value)
    {
        obj.SetValue(CommandProperty, value);
    }

    public static ICommand? GetCommand(DependencyObject obj)
    {
        return (ICommand)obj.GetValue(CommandProperty);
    }

    private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Selector selector)
        {
            // Removing before adding keeps one subscription per selector however many times
            // Command is reassigned.
            selector.SelectionChanged -= OnSelectionChanged;
            selector.SelectionChanged += OnSelectionChanged;
        }
    }

    private static void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        Selector selector = sender as Selector;
        ICommand command = GetCommand(selector);

        if (command != null && command.CanExecute(selector.SelectedItem))
        {
            command.Execute(selector.SelectedItem);
        }
    }
}
