/*
 * Embeddable version of the registration form that exposes its inputs as dependency properties.
 * AppName, AppAlias and Prompt are copied into the resource view model only when the control
 * loads. LicenseKey, by contrast, pushes each new value straight to the view model, which
 * validates it. Every EnterEvent from the view model is re-raised from this control with the view
 * model as sender.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace UserVerify
{
    /// <summary>
    /// Interaction logic for UCRegister.xaml
    /// </summary>
    public partial class UCRegister : UserControl
    {
        private readonly RegisterViewModel _viewModel;

        public event EventHandler<LicenseSetting> EnterEvent;

        public UCRegister()
        {
            InitializeComponent();
            _viewModel = this.Resources["RegisterViewModel"] as RegisterViewModel;
            _viewModel.EnterEvent += _viewModel_EnterEvent;
        }

        public static readonly DependencyProperty AppNameProperty =
            DependencyProperty.Register(nameof(AppName), typeof(string), typeof(UCRegister), new PropertyMetadata(null));

        public string AppName
        {
            get => (string)GetValue(AppNameProperty);

            set => SetValue(AppNameProperty, value);
        }

        public static readonly DependencyProperty PromptProperty =
            DependencyProperty.Register(nameof(Prompt), typeof(string), typeof(UCRegister), new PropertyMetadata(null));

        public string Prompt
        {
            get => (string)GetValue(PromptProperty);

            set => SetValue(PromptProperty, value);
        }

        public static readonly DependencyProperty AppAliasProperty =
            DependencyProperty.Register(nameof(AppAlias), typeof(string), typeof(UCRegister), new PropertyMetadata(null));

        public string AppAlias
        {
            get => (string)GetValue(AppAliasProperty);

            set => SetValue(AppAliasProperty, value);
        }

        /// <summary>
        /// Runs on each LicenseKey change. Setting LicenseKey to the value it already holds raises
        /// no further change, so the callback does not recurse.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var ctrl = (UCRegister)d;
            ctrl._viewModel.LicenseCode = (string)e.NewValue;
            ctrl.LicenseKey = (string)e.NewValue;
        }

        /// <summary>
        /// Binds two-way by default, so bindings on LicenseKey need no explicit Mode.
        /// </summary>
        public static readonly DependencyProperty LicenseKeyProperty =
            DependencyProperty.Register(nameof(LicenseKey), typeof(string), typeof(UCRegister),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, PropertyChangedCallback));

        public string LicenseKey
        {
            get => (string)GetValue(LicenseKeyProperty);

            set => SetValue(LicenseKeyProperty, value);
        }

        public static readonly DependencyProperty CountProperty =
            DependencyProperty.Register(nameof(Count), typeof(int), typeof(UCRegister), new PropertyMetadata(0));

        /// <summary>
        /// The getter reads the view model's count rather than CountProperty, so a value set
        /// through the setter or a binding is not what the getter returns.
        /// </summary>
        public int Count
        {
            get => _viewModel.LicenseCount;
            set => SetValue(CountProperty, value);
        }

        /// <summary>
        /// Changes to these three properties after loading are not passed on, because the
        /// properties have no change callbacks.
        /// </summary>
        private void UCRegister_OnLoaded(object sender, RoutedEventArgs e)
        {
            _viewModel.AppName = AppName;
            _viewModel.AppAlias = AppAlias;
            _viewModel.Prompt = Prompt;
        }

        private void _viewModel_EnterEvent(object sender, LicenseSetting e)
        {
            EnterEvent?.Invoke(sender, e);
        }
    }
}
