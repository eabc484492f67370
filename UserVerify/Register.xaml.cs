/*
 * Modal window that shows a license code for editing and reports whether it was accepted. The
 * constructor keeps the arguments and subscribes to the view model taken from the window
 * resources. Loaded copies the arguments into that view model, and the first EnterEvent it raises
 * closes the window with Result set to that event's validity.
 */
using System;
using System.Windows;

namespace UserVerify
{
    /// <summary>
    /// Interaction logic for Register.xaml
    /// </summary>
    internal partial class Register : Window
    {
        private readonly RegisterViewModel _viewModel;
        private readonly string _appName;
        private readonly string _appAlias;
        private readonly string _licenseKey;
        private readonly string _prompt;
        public bool Result = false;


        internal Register(string appName, string prompt, string alias, string licenseKey)
        {
            InitializeComponent();
            _viewModel = this.Resources["RegisterViewModel"] as RegisterViewModel;
            _viewModel.EnterEvent += _viewModel_EnterEvent;
            _appName = appName;
            _appAlias = alias;
            _licenseKey = licenseKey;
            _prompt = prompt;
            Topmost = true;
        }

        private void _viewModel_EnterEvent(object sender, LicenseSetting e)
        {
            Result = e.IsValid;
            Close();
        }

        /// <summary>
        /// Alias and name are copied before the code, because assigning LicenseCode makes the view
        /// model validate, and validation returns early while there is no alias.
        /// </summary>
        private void Register_OnLoaded(object sender, RoutedEventArgs e)
        {
            Title = "Register " + _appName;
            _viewModel.AppName = _appName;
            _viewModel.AppAlias = _appAlias;
            _viewModel.Prompt = _prompt;
            LicenseCode = _licenseKey;
            if (LicenseCode != null)
            {
                _viewModel.AppAlias = _appAlias;
                _viewModel.AppName = _appName;
            }
        }

        public string LicenseCode
        {
            get => _viewModel.LicenseCode;
            // Null becomes an empty string, and SavedLicenseCode keeps the starting value so that
            // closing with an invalid code can restore it.
            private set
            {
                if (value == null)
                {
                    _viewModel.LicenseCode = string.Empty;
                    _viewModel.SavedLicenseCode = string.Empty;
                }
                else
                {
                    _viewModel.LicenseCode = value;
                    _viewModel.SavedLicenseCode = value;
                }
            }
        }

        public DateOnly ExpiryDate => _viewModel.ExpiryDate;
        public bool? IsValid => _viewModel.IsValid;
        public byte LicenseCount => _viewModel.LicenseCount;
    }
}
