/*
 * View model behind the registration dialog. It loads the user name, key code, site id and
 * verified flag from application settings, decodes the key locally in GetIsEnabled to fill the
 * expiry and lab limit, and exposes status text and a brush for binding. Dependent properties are
 * notified by hand: IsEnabled raises RegistrationStatus, ExpiryDate raises ExpiryDateString, and
 * IsVerified and isBusy raise EnterMessage. Editing KeyCode writes straight to settings and saves.
 * AppVersion and IsNotRegistry read installer values through RegistryData.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using PhotoLabQc.Main;
using PhotoLabQc.Properties;
using System;
using System.Windows.Media;
using UserVerify;

namespace PhotoLabQc.Registration;

public partial class RegistrationViewData : ObservableObject
{
    int _labs;
    DateTime? _expiryDate;
    bool _isEnabled;
    ILogger _logger;
    readonly RegistryData _registryData;
    bool _isBusy;
    /// <summary>
    /// The key code as loaded at construction; the KeyCode setter compares against it to clear
    /// IsVerified when a different key is entered.
    /// </summary>
    readonly string keyCode;
    const string appName = "PLQC";
    Guid SiteId;

    public RegistrationViewData(ILogger<RegistrationViewData> logger, RegistryData registryData)
    {
        _logger = logger;
        _registryData = registryData;
        // This must run before KeyCode is set: with a stored key, the setter finds it equal to
        // keyCode and leaves IsVerified alone, though it still saves the same key to settings.
        keyCode = Settings.Default.KeyCode;
        KeyCode = Settings.Default.KeyCode;
        UserName = Settings.Default.UserName;
        SiteId = Settings.Default.SiteId;
        // Set last because the UserName setter has just set IsVerified from whether the name is
        // blank; the stored flag overrides that.
        IsVerified = Settings.Default.Verified;
    }

    bool isBusy
    {
        get => _isBusy;
        set 
        {
            if (_isBusy == value) return;
            _isBusy = value;
            OnPropertyChanged(nameof(EnterMessage));
        }
    }

    public string AppVersion
    {
        get
        {
            try
            {
                return _registryData.GetRegItems().version ?? string.Empty;
            }
            catch (Exception)
            {

                return string.Empty;
            }
        }
    }

    public string EnterMessage
    {
        get
        {
            // The checks run in order, so a busy state hides the verified state.
            if (isBusy) return "Please wait";
            if (!IsVerified) return "license not verified";
            if (IsVerified) return "license verified";
            return "Enter to verify license";
        }
    }

    public Brush StatusBrush
    {
        get => RegistrationStatus == "OK" ? Brushes.Blue : Brushes.Red;
    }

    /// <summary>
    /// Reading this getter changes state: it resets IsVerified to false on each read and sets it
    /// true only on the final branch. An enabled license reports OK at once with IsVerified left
    /// false, and a pending agent id above 1 reports To be verified.
    /// </summary>
    public string RegistrationStatus
    {
        get
        {
            IsVerified = false;
            if (IsEnabled) return "OK";
            if (string.IsNullOrWhiteSpace(KeyCode)) return "No key";
            if (!IsValid.HasValue) return "Unknown";
            if (!IsValid.Value) return "Invalid";
            if (!IsEnabled) return "The license has been disabled";
            if (!CheckExpiryDate(ExpiryDate)) return "Expired";
            if (AgentId > 1) return "To be verified";
            IsVerified = true;
            return "OK";
        }
    }

    /// <summary>
    /// A null expiry counts as not expired, and only the date part is compared, so the license
    /// still passes on its expiry day.
    /// </summary>
    bool CheckExpiryDate(DateTime? expiryDate)
    {
        if (expiryDate == null) return true;
        return DateTime.Now.Date <= expiryDate.Value.Date;
    }

    bool ValidName { get; set; }
    public bool? IsValid { get; set; }
    public bool IsLicenseValid { get; set; }

    byte AgentId { get; set; }

    public bool IsEnabled
    {
        get => _isEnabled;
        set
        {
            if (value == _isEnabled) return;
            _isEnabled = value;
            OnPropertyChanged(nameof(RegistrationStatus));
        }
    }

    public DateTime? ExpiryDate
    {
        get => _expiryDate;
        set
        {
            if (Equals(value, _expiryDate)) return;
            _expiryDate = value;
            OnPropertyChanged(nameof(ExpiryDateString));
        }
    }

    public bool IsNotRegistry
    {
        get
        {
            // Once a read succeeds, the result is cached for the lifetime of this object. A read
            // that throws returns false without caching, so the next access tries again.
            if (_isNotRegistry.HasValue) return _isNotRegistry.Value;
            RegistryItems db;

            try
            {
                db = _registryData.GetRegItems();
            }
            catch (Exception)
            {
                return false;
            }

            // The license counts as locked by the installer only when both the license and email
            // values exist.
            bool isReg = db != null && db.lic != null && db.user != null;
            if (isReg) RegistryMessage = "License is locked by Registry settings";
            else RegistryMessage = string.Empty;
            _isNotRegistry = !isReg;
            return _isNotRegistry.Value;
        }
    }
    bool? _isNotRegistry;

    string hs = string.Empty;
    public string RegistryMessage 
    {
        get => hs;
        private set => SetProperty(ref hs, value);
    }

    bool IsVerified
    {
        get => _isVerified;
        set
        {
            if (value == _isVerified) return;
            _isVerified = value;
            OnPropertyChanged(nameof(EnterMessage));
        }
    }

    bool _isVerified;
    /// <summary>
    /// Decodes KeyCode locally. An invalid key clears KeyCode, which also saves the empty key,
    /// shows a message and returns false with labs 0. A past expiry returns false with ExpiryDate
    /// already set, so the date still shows.
    /// </summary>
    public bool GetIsEnabled(out DateOnly expiryDate, out int labs)
    {
        labs = 0;
        bool verify = VerifyCode.VerifyUser(KeyCode, out expiryDate, out byte labCount);
        _logger.LogInformation("Verifying user: UserName={UserName} success={success}", UserName, verify);
        if (!verify)
        {
            KeyCode = string.Empty;
            IsEnabled = false;
            System.Windows.MessageBox.Show("The User Name or Key are not valid");
            OnPropertyChanged(nameof(RegistrationStatus));
            OnPropertyChanged(nameof(StatusBrush));
            return false;
        }
        // DateOnly.MaxValue from the decoder means no expiry, shown through a null ExpiryDate.
        if (expiryDate == DateOnly.MaxValue)
        {
            ExpiryDate = null;
        }
        else
        {
            ExpiryDate = new DateTime(expiryDate.Year, expiryDate.Month, expiryDate.Day);
            if (expiryDate < DateOnly.FromDateTime(DateTime.Now))
            {
                IsEnabled = false;
                return false;
            }
        }
        // Raw counts 0 and 1 give 1, and 2 to 23 are used directly. Counts 24 to 31 step up in
        // tens from 30 to 100, so 26 gives 50, and anything above 31 passes through unchanged.
        if (labCount <= 1)
        {
            labs = 1;
        }
        else if (labCount > 23)
        {
            labs = labCount switch
            {
                24 => 30,
                25 => 40,
                26 => 50,
                27 => 60,
                28 => 70,
                29 => 80,
                30 => 90,
                31 => 100,
                _ => labCount
            };
        }
        else labs = labCount;
        return true;
    }

    public bool RegSuccess { get; set; }
    public string? UserName
    {
        get => _userName;
        set
        {
            if (value == _userName) return;
            _userName = value;
            // Any non-blank name marks the model as verified, and a blank one clears it.
            if (string.IsNullOrWhiteSpace(_userName))
            {
                IsVerified = false;
            }
            else
            {
                IsVerified = true;
            }
            OnPropertyChanged(nameof(UserName));
        }
    }
    string _userName = string.Empty;

    public string? KeyCode
    {
        get => _keyCode;
        set
        {
            if (_keyCode == value) return;
            _keyCode = value;
            if (_keyCode != keyCode) IsVerified = false;
            // Each change is saved immediately, including the empty key that GetIsEnabled writes
            // for an invalid key.
            Settings.Default.KeyCode = _keyCode;
            Settings.Default.Save();
            OnPropertyChanged(nameof(KeyCode));
        }
    }
    string _keyCode = string.Empty;

    public int Labs
    {
        get => _labs;
        set
        {
            if (value == _labs) return;
            _labs = value;
            OnPropertyChanged(nameof(Labs));
        }
    }
    public string ExpiryDateString
    {
        get
        {
            // Both null and DateTime.MaxValue read as No expiry, and DateTime.MinValue reads as
            // Not valid.
            if (ExpiryDate == null) return "No expiry";
            if (ExpiryDate == DateTime.MinValue) return "Not valid";
            if (ExpiryDate == DateTime.MaxValue) return "No expiry";
            return ExpiryDate!.Value.ToShortDateString();
        }
    }
}
