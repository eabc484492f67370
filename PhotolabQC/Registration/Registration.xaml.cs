/*
 * Runs a registration window bound to a RegistrationViewData. When the register control reports a
 * license, its key, lab count, expiry and validity are copied into the view data, and the expiry
 * is written to settings straight away. On closing, GetIsEnabled decides the outcome. If it
 * reports enabled, the user name, key, expiry and lab count are stored. Otherwise the lab count
 * and key are cleared. Settings are saved in both cases.
 */
using System.ComponentModel;
using System.Windows;
using UserVerify;

namespace PhotoLabQc.Registration;

/// <summary>
/// Interaction logic for Registration.xaml
/// </summary>
public partial class Registration
{
    readonly RegistrationViewData registrationViewData;
    
    public Registration(RegistrationViewData registrationViewData)
    {
        InitializeComponent();
        this.registrationViewData = registrationViewData;
        this.DataContext = registrationViewData;
    }
    
    private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void Registration_OnClosing(object? sender, CancelEventArgs e)
    {
        // The returned flag becomes DialogResult at the end, so a caller using ShowDialog gets
        // true only when this reports enabled.
        var r = registrationViewData.GetIsEnabled(out var date, out int labs);
        if (r)
        {
            PhotoLabQc.Properties.Settings.Default.UserName = registrationViewData.UserName;
            PhotoLabQc.Properties.Settings.Default.KeyCode = registrationViewData.KeyCode;
            // Converting at TimeOnly.MinValue stores midnight at the start of the day. This
            // overwrites the end-of-day expiry that the enter handler wrote for the same date.
            var dateTime = date.ToDateTime(TimeOnly.MinValue);
            PhotoLabQc.Properties.Settings.Default.ExpiryDate = dateTime;
            PhotoLabQc.Properties.Settings.Default.Labs = labs;
        }
        else
        {
            // Only the lab count and key are cleared; the user name and expiry keep their stored
            // values.
            PhotoLabQc.Properties.Settings.Default.Labs = 0;
            PhotoLabQc.Properties.Settings.Default.KeyCode = string.Empty;
        }
        
        PhotoLabQc.Properties.Settings.Default.Save();
        DialogResult = r;
    }
    
    private void UCRegister_OnEnterEvent(object? sender, LicenseSetting e)
    {
        registrationViewData.KeyCode = e.Key;
        registrationViewData.Labs = e.Labs;
        // TimeOnly.MaxValue makes the expiry the last tick of that day, so the license still
        // counts on its final date.
        registrationViewData.ExpiryDate = e.ExpiryDate.ToDateTime(TimeOnly.MaxValue);
        registrationViewData.IsEnabled = e.IsValid;
        if (registrationViewData.ExpiryDate.HasValue)
        {
            PhotoLabQc.Properties.Settings.Default.ExpiryDate = registrationViewData.ExpiryDate.Value;
        }
        else
        {
            PhotoLabQc.Properties.Settings.Default.ExpiryDate = DateTime.MaxValue;
        }
    }
}
