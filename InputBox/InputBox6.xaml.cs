/*
 * A WPF dialog that asks for one string, either typed into a text box or picked from a combo box.
 * The constructor used decides which control is visible, and Input reads or writes whichever one
 * that is. OK closes the dialog with DialogResult true only when the value has non-whitespace
 * content.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace InputBox
{
    public partial class InputBox6 : Window
    {
        /// <summary>
        /// Changes neither control's visibility, so Input follows whatever the markup leaves
        /// visible.
        /// </summary>
        public InputBox6()
        {
            InitializeComponent();
        }

        public InputBox6(string title, string prompt)
        {
            InitializeComponent();

            comboInput.Visibility = Visibility.Collapsed;
            textBoxInput.Visibility = Visibility.Visible;

            this.Title = title;
            labelPrompt.Content = prompt;
        }

        public InputBox6(string title, string prompt, int maxlength)
        {
            InitializeComponent();

            comboInput.Visibility = Visibility.Collapsed;
            textBoxInput.Visibility = Visibility.Visible;

            this.Title = title;
            labelPrompt.Content = prompt;
            // A zero or negative maxlength leaves the text box's MaxLength unchanged.
            if (maxlength > 0)
            {
                textBoxInput.MaxLength = maxlength;
            }
        }

        public InputBox6(string title, string prompt, List<string> selList)
        {
            InitializeComponent();

            comboInput.Visibility = Visibility.Visible;
            textBoxInput.Visibility = Visibility.Collapsed;
            // Binds the caller's list itself; Input then returns the selected entry as a string.
            comboInput.ItemsSource = selList;

            this.Title = title;
            labelPrompt.Content = prompt;
        }

        public string Input
        {
            get
            {
                // The text box's visibility is the mode switch: collapsed means combo mode.
                if (textBoxInput.Visibility == Visibility.Visible)
                {
                    return textBoxInput.Text;
                }
                else
                {
                    // Null when no item is selected.
                    return (string)comboInput.SelectedItem;
                }
            }
            set
            {
                if (textBoxInput.Visibility == Visibility.Visible)
                {
                    textBoxInput.Text = value;
                }
                else
                {
                    comboInput.SelectedItem = value;
                }
            }
        }

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            // Blank input such as "  " or no selection sets false, so ShowDialog reports it like
            // Cancel.
            if (string.IsNullOrWhiteSpace(Input))
            {
                this.DialogResult = false;
            }
            else
            {
                this.DialogResult = true;
            }
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus goes to the text box in both modes.
            FocusManager.SetFocusedElement(this, textBoxInput);
        }
    }
}
