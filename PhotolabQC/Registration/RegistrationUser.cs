/*
 * Checks the stored license when the app starts and decides whether it may run. The key code held
 * in application settings is decoded locally by VerifyCode.VerifyUser. An online check follows
 * when the settings are not marked verified or have no usable last-check time. The expiry date and
 * lab count from the key are then applied. GetRegistrationAsync returns true to go on, false when
 * the server rejects the license, null on a server or network error, and otherwise whatever the
 * registration dialog returns. Every non-null outcome writes the gathered values back through the
 * local SaveSettings helper, which captures the method's variables.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Threading.Tasks;
using DataTransfer6;
using Transfer;
using UserVerify;
using PhotoLabQc.Properties;

namespace PhotoLabQc.Registration;

public class RegistrationUser(ILogger<RegistrationUser> logger)
{

    readonly ILogger<RegistrationUser> _logger = logger;

    public async Task<bool?> GetRegistrationAsync()
    {
        string userName = Settings.Default.UserName;
        string keyCode = Settings.Default.KeyCode;
        bool verified = Settings.Default.Verified;
        DateTime? expiry = null;
        // If reading the stored expiry throws, expiry stays null, and SaveSettings later writes
        // DateTime.MaxValue for it unless a valid key replaces it below.
        try
        {
            expiry = Settings.Default.ExpiryDate;
        }
        catch (Exception x)
        {
            _logger.LogWarning(x, "Failed to parse expiry date from settings. Defaulting to null.");
        }
        int labs = Settings.Default.Labs;
        _logger.LogInformation("Verify Registration settings {UserName}", userName);
        // The decision rests on the key code alone: expiryDate and labCount are decoded from it,
        // while the stored ExpiryDate and Labs settings are only carried along to be saved again.
        var verifyUser = VerifyCode.VerifyUser(keyCode, out DateOnly expiryDate, out byte labCount);
        DateTime lastCheck;
        try
        {
            lastCheck = Settings.Default.LastCheck;
        }
        catch (Exception x)
        {
            _logger.LogWarning(x, "Failed to parse last check date from settings. Defaulting to null.");
            // DateTime.MinValue here also forces the online check further down, even when the
            // settings say verified.
            lastCheck = DateTime.MinValue;
        }
        if (!verifyUser)
        {
            _logger.LogError("Registration settings are invalid: {UserName}", userName);
            // The saved lab count drops to zero, and the caller gets the dialog's answer, which is
            // null if the dialog closes without a result.
            labs = 0;
            SaveSettings();
            return ShowRegistration();
        }
        // After a successful check, verified is true and lastCheck holds a real time, and both are
        // saved at the end, so later starts skip this block while they stay stored.
        if (!verified || lastCheck == DateTime.MinValue)
        {
            _logger.LogInformation("Verifying license online");
            try
            {
                var result = await CheckRegistryOnline(userName, keyCode, labCount, expiryDate).ConfigureAwait(false);
                if (result == null)
                {
                    _logger.LogError("License check failed due to server error.");
                    // Nothing is saved on a server error, so the next start repeats the online
                    // check.
                    return null;
                }
                if (result == false)
                {
                    _logger.LogInformation("Verifying license failed.");
                    // verified and lastCheck are saved unchanged, so the online check runs again
                    // on the next start.
                    SaveSettings();
                    return false;
                }
                // Update settings
                lastCheck = DateTime.Now;
                verified = true;
                _logger.LogInformation("License verified online successfully. Expiry date: {ExpiryDate}, Labs: {Labs}", expiryDate, labCount);
            }
            catch (Exception x)
            {
                _logger.LogCritical(x, $"An error occurred while checking the registry API: {x.InnerException}");
                return null;
            }
        }
        _logger.LogInformation("License: Expiry date: {ExpiryDate}, Labs: {Labs}", expiryDate, labCount);
        DateOnly todayDate = DateOnly.FromDateTime(DateTime.Now);
        if (expiryDate < todayDate)
        {
            _logger.LogError("The license for this app has expired.");
            labs = 0;
            SaveSettings();
            return ShowRegistration();
        }
        // A plain difference of day numbers: an expiry day number of 740010 checked on day 739990
        // gives 20, which is under 30, so the warning box shows on every start inside that window,
        // and a license expiring today gives 0.
        var days = expiryDate.DayNumber - todayDate.DayNumber;
        if (days < 30)
        {
            _logger.LogInformation("Expiry warning");
            var message = $"The license for this app will expire in {days} days" + Environment.NewLine +
                                                "Contact the license provider to obtain a new license.";
            System.Windows.MessageBox.Show(message, "Licesne Expiry",
                            System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
        // A decoded count of 0 becomes 1, anything above 30 becomes 100, and 1 to 30 are kept as
        // they are.
        if (labCount == 0) labCount = 1;
        else if (labCount > 30) labCount = 100;
        // The expiry is stored as midnight at the start of the expiry day.
        expiry = expiryDate.ToDateTime(new TimeOnly(0, 0));
        labs = labCount;
        SaveSettings();
        return true;

        // Saves the method's current local values, so each exit path decides what is stored by
        // changing those variables before calling it.
        void SaveSettings()
        {
            Settings.Default.UserName = userName;
            Settings.Default.KeyCode = keyCode;
            Settings.Default.Verified = verified;
            Settings.Default.ExpiryDate = expiry ?? DateTime.MaxValue;
            Settings.Default.LastCheck = lastCheck;
            Settings.Default.Labs = labs;
            Settings.Default.Save();
        }
    }

    /// <summary>
    /// Turns the API tuple into the three-way result: a null success passes through as null, true
    /// also sets Settings.Default.Verified and saves it, and false shows a warning box before
    /// returning.
    /// </summary>
    async Task<bool?> CheckRegistryOnline(string userName, string key, int count, DateOnly? expiryDate)
    {
        var result = await CheckRegistryApi(userName, key, count, expiryDate).ConfigureAwait(false);
        if (result.success == null) return null;
        if (result.success.Value)
        {
            Settings.Default.Verified = true;
            Settings.Default.Save();
            _logger.LogInformation("The license for this app has been verified.");
            return true;
        }
        _logger.LogError("The license for this app is not verified.");
        System.Windows.MessageBox.Show("The license for this app is not verified " + Environment.NewLine +
                                       "Contact the license provider to obtain a new license.", "Licesne Expiry",
                                        System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        return false;
    }
    /// <summary>
    /// The request carries this machine's host name, MAC addresses and hardware id; errors are
    /// logged and returned as a null success instead of being thrown.
    /// </summary>
    async Task<(bool? success, string? message)> CheckRegistryApi(string user, string license, int labs, DateOnly? expiry)
    {
        LicenseRegister licenceService = new();
        try
        {
            LicenseRegister license6Service = licenceService;
            var ids = HardwareIds.Reference.GetIds();
            License6bTransfer request = new()
            {
                Email = user,
                License = license,
                HostName = ids.HostName,
                MacAddresses = ids.MacAddresses,
                HardwareGuid = ids.HardwareUuid,
                LabLimit = labs,
                Expiry = expiry?.ToDateTime(new TimeOnly(0, 0))
            };
            var result = await license6Service.License6Check(request);
            if (result == null)
            {
                _logger.LogError("License check failed.");
                return (null, "License check failed.");
            }
            // The server's Enabled flag becomes the success value and its Message the second
            // element.
            return (result?.Enabled, result?.Message);
        }
        catch (Exception x)
        {
            _logger.LogCritical(x, $"An error occurred while checking the registry API: {x.InnerException}");
            return (null, "License check error.");
        }
    }

    /// <summary>
    /// Resolves the Registration window from a new DI scope, centres it on the main window and
    /// blocks in ShowDialog, returning its nullable result. The scope is disposed only after the
    /// dialog closes.
    /// </summary>
    public static bool? ShowRegistration()
    {
        using var scope = CommonValues.ServiceHelper.Services.CreateScope();
        var registrationWindow = scope.ServiceProvider.GetRequiredService<Registration>();
        registrationWindow.Owner = System.Windows.Application.Current.MainWindow;
        registrationWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
        registrationWindow.Topmost = true;
        return registrationWindow.ShowDialog();
    }
}
