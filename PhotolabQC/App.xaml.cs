using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using PhotoLabQc.Main;
using Serilog;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Markup;

namespace PhotolabQC
{
    public partial class App : Application
    {
        public IHost Host { get; set; } = default!;

        protected override void OnStartup(StartupEventArgs e)
        {
            OnStartupAsync(e);
        }

        private async Task OnStartupAsync(StartupEventArgs e)
        {
            base.OnStartup(e);

            // This makes bindings format numbers and dates in the user's culture. OverrideMetadata
            // may run only once for a type, and a second call throws.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement),
            new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name)));

            // Marking the exception handled keeps the application running instead of letting WPF
            // shut it down.
            this.DispatcherUnhandledException += (s, exArgs) =>
            {
                Log.Error(exArgs.Exception, $"Unhandled UI exception");
                exArgs.Handled = true;
            };

            // Exceptions raised here cannot be recovered, so they are only recorded before the
            // process ends.
            AppDomain.CurrentDomain.UnhandledException += (s, exArgs) =>
            {
                Log.Fatal((Exception)exArgs.ExceptionObject, "Unhandled domain exception");
            };

            // This must be set before the host starts and before any window is resolved, so code
            // that is not built by the container can still reach services.
            CommonValues.ServiceHelper.Services = Host.Services;

            // A failed start is shown and ends the app, which otherwise would run on with no window.
            try
            {
                await Host.StartAsync();

                var main = Host.Services.GetRequiredService<MainWindow>();
                main.Show();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Start failed");
                MessageBox.Show($"PhotolabQC could not start:{Environment.NewLine}{ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown(-1);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            OnExitAsync(e);
        }

        private async Task OnExitAsync(ExitEventArgs e)
        {
            try
            {
                // Errors while stopping are ignored so that Dispose and base.OnExit still run.
                await Host.StopAsync();
            }
            catch (Exception)
            {
                
            }

            Host.Dispose();
            base.OnExit(e);
        }
    }

    public static class Program
    {
        /// <summary>
        /// WPF requires a single-threaded apartment on the UI thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // The Global\ prefix makes this single-instance check span every session on the
            // machine. The using keeps the mutex owned until Main returns, so a second copy sees
            // createdNew false and exits.
            using var mutex = new Mutex(true, @"Global\{5acade5a-e381-451b-a70f-187617bfd0ec}", out bool createdNew);

            if (!createdNew)
            {
                MessageBox.Show("PhotolabQC is already running", "PhotolabQC",
                                MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Map splits events by their "Name" property, and each value gets its own daily file.
            // Events without it go to "logs\PhotolabQC-.log". Each file is capped at 1 GB, and the
            // 14-file limit applies to each name separately. The path is relative to the working
            // directory.
            Log.Logger = new LoggerConfiguration()
            .MinimumLevel.Information()
            .Enrich.FromLogContext()
            .WriteTo.Map("Name", "", (name, wt) =>
                        wt.File(
                            path: $@"logs\PhotolabQC-{name}.log",
                            rollingInterval: RollingInterval.Day,
                            fileSizeLimitBytes: 1024L * 1024L * 1024L,  //1GB
                            retainedFileCountLimit: 14,
                            outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] [{SourceContext}] {Message:lj}{NewLine}{Exception}"
                        )
                        )
            .CreateLogger();

            try
            {
                Log.Information($"Starting PhotolabQC {DateTime.Now}");
                var host = CreateHostBuilder(args).Build();

                var application = new App { Host = host };
                // This loads the App.xaml resources before Run creates any window.
                application.InitializeComponent();
                application.Run();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "PhotolabQC terminated unexpectedly");
            }
            finally
            {
                // This runs on every path, including when Run throws, so buffered log events reach
                // the files.
                Log.CloseAndFlush();
            }

            
        }

        /// <summary>
        /// UseSerilog routes the host's logging to the Log.Logger configured in Main. MainWindow
        /// and MainViewData are shared singletons, and every other service is created fresh on each
        /// resolve.
        /// </summary>
        private static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSerilog()
                .ConfigureServices((context, services) =>
                {
                    services.AddSingleton<MainWindow>();
                    services.AddSingleton<MainViewData>();
                    services.AddTransient<DataValues.Interfaces.IData, NET6Data.Data>();
                    services.AddTransient<DataValues.Interfaces.IChartData, NET6Data.ChartData>();
                    services.AddTransient<PhotoLabQc.Options.Options>();
                    services.AddTransient<PhotoLabQc.Options.OptionsViewData>();
                    services.AddTransient<PhotoLabQc.Registration.RegistrationUser>();
                    services.AddTransient<PhotoLabQc.Registration.Registration>();
                    services.AddTransient<PhotoLabQc.Registration.RegistrationViewData>();
                    services.AddTransient<PhotoLabQc.Aims.AimSelectViewData>();
                    services.AddTransient<PhotoLabQc.Main.BackupRestoreViewData>();
                    services.AddTransient<PhotoLabQc.Registration.RegistryData>();
                    services.AddTransient<PhotoLabQc.ViewData.AppUpdater>();
                    services.AddTransient<PhotoLabQc.Chart.ChartViewData>();
                    services.AddTransient<PhotoLabQc.Aims.CSAimViewData>();
                });
    }
}

namespace PhotoLabQc
{
    /// <summary>
    /// The RECT structure defines a rectangle by the coordinates
    /// of its upper-left and lower-right corners.
    /// </summary>
    [Serializable]
    public struct RECT
    {
        /// <summary>
        /// Specifies the x-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int Left;
        /// <summary>
        /// Specifies the y-coordinate of the upper-left corner of the rectangle.
        /// </summary>
        public int Top;
        /// <summary>
        /// Specifies the x-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int Right;
        /// <summary>
        /// Specifies the y-coordinate of the lower-right corner of the rectangle.
        /// </summary>
        public int Bottom;

        /// <summary>
        /// Constructor, that creates a rectangle with the given coordinates.
        /// </summary>
        /// <param name="left">The left-top x position</param>
        /// <param name="top">The left-top y position</param>
        /// <param name="right">The right-bottom x position</param>
        /// <param name="bottom">The right-bottom y position</param>
        public RECT(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    /// <summary>
    /// The POINT structure defines the x- and y- coordinates of a point.
    /// </summary>
    [Serializable]
    public struct POINT
    {
        /// <summary>
        /// Specifies the x-coordinate of a point.
        /// </summary>
        public int X;
        /// <summary>
        /// Specifies the y-coordinate of a point.
        /// </summary>
        public int Y;

        /// <summary>
        /// Constructor, that creates a point with the given coordinates.
        /// </summary>
        /// <param name="x">Position on x-axis</param>
        /// <param name="y">Position on y-axis</param>
        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }

    }
}
