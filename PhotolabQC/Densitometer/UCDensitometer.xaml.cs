/*
 * User control that opens and closes a serial connection to a densitometer through DensInput and
 * raises each incoming raw string again as DataReceived. The OpenPort dependency property is the
 * single switch. OpenCommand flips it based on the port's real state, and its change callback
 * calls OnOpenPort(bool), which opens or closes the port and sets the button text and colour.
 * ComPort and Baud come from bindings and feed the command's CanExecute, which is refreshed after
 * most changes. Unloading closes the port but keeps OpenPort, so loading again reopens it.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using DensitometerInput;

namespace PhotoLabQc.Densitometer;

/// <summary>
/// Interaction logic for UCDensitometer.xaml
/// </summary>
public sealed partial class UCDensitometer:UserControl, INotifyPropertyChanged
{
    /// <summary>
    /// Created on the first open and reused for later opens.
    /// </summary>
    private DensInput? _densInput;
    private string? lastComport;
    private bool _terminal;
    public static readonly DependencyProperty ComPortProperty = DependencyProperty.Register(
        nameof(ComPort), typeof(string), typeof(UCDensitometer), new FrameworkPropertyMetadata(null,
            FrameworkPropertyMetadataOptions.Journal, OnComPort));


    public static readonly DependencyProperty BaudProperty =
        DependencyProperty.Register(nameof(Baud), typeof(string), typeof(UCDensitometer),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Journal, OnBaud));

    public static readonly DependencyProperty OpenPortProperty =
        DependencyProperty.Register(nameof(OpenPort), typeof(bool), typeof(UCDensitometer),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.Journal, OpenChanged));

    public static readonly DependencyProperty DensitometerProperty =
        DependencyProperty.Register(nameof(Densitometer), typeof(short), typeof(UCDensitometer),
            new FrameworkPropertyMetadata((short)0, FrameworkPropertyMetadataOptions.Journal));

    /// <summary>
    /// Routes bound values through the CLR setter so the Open command's CanExecute is refreshed;
    /// the setter's SetValue repeats the same value and raises no further callback.
    /// </summary>
    private static void OnComPort(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is UCDensitometer densitometer)
        {
            densitometer.ComPort = (string) e.NewValue;
        }
    }

    

    private static void OnBaud(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is UCDensitometer densitometer)
        {
            densitometer.Baud = (string)e.NewValue;

        }
    }

    /// <summary>
    /// Any exception from opening or closing, such as a Baud of "abc" failing int.Parse, ends in
    /// one error box and leaves OpenPort at its new value.
    /// </summary>
    private static void OpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {

        if (d is UCDensitometer densitometer)
        {
            try
            {
                densitometer.OnOpenPort((bool) e.NewValue);
            }
            catch (Exception exception)
            {
                MessageBox.Show("Cannot open com port", "Error",MessageBoxButton.OK,MessageBoxImage.Error);
            }


        }
    }

    public string? ComPort
    {
        get => (string?)GetValue(ComPortProperty);
        set
        {
             SetValue(ComPortProperty, value);
            ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();
        }
    }

    public string? Baud
    {
        get => (string?)GetValue(BaudProperty);
        set
        {
             SetValue(BaudProperty, value);
            ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();
        }
    }

    public ObservableCollection<string> SerialPorts { get; set; } = new ObservableCollection<string>();

    public bool OpenPort
    {
        get => (bool)GetValue(OpenPortProperty);
        set => SetValue(OpenPortProperty, value);
    }

    public short Densitometer
    {
        get => (short)GetValue(DensitometerProperty);
        set => SetValue(DensitometerProperty, value);
    }

    public delegate void DataReceivedDel(object sender, string rawData);

    public event DataReceivedDel? DataReceived;


    public UCDensitometer()
    {
        // Commands are assigned before InitializeComponent because values set in XAML run setters
        // and callbacks that cast OpenCommand, and these would otherwise hit null.
        PortsCommand = new RelayCommand(OnGetPorts, CanGetPorts);
        OpenCommand = new RelayCommand(OnOpenPort, CanOpenPort);
        TestCommand = new RelayCommand(OnTest);
        InitializeComponent();
        GetPorts();
    }

    private void OnDataReceived(string rawData)
    {
        DataReceived?.Invoke(this, rawData);
    }

    private void UCDensitometer_OnLoaded(object sender, RoutedEventArgs e)
    {
        // OpenPort may still be true from before an unload closed the port. Assigning it the value
        // it already holds raises no callback, so the port is opened again directly.
        if (Densitometer > 0 && OpenPort && _densInput?.IsOpen() != true)
            OnOpenPort(true);
        ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();
    }

    private void UCDensitometer_OnUnloaded(object sender, RoutedEventArgs e)
    {
        // Only closes the port; OpenPort and the DataInReceived hook stay in place, which lets the
        // Loaded handler reopen the port.
        _densInput?.ClosePort();
    }

  

    private void DensInputDataInReceived(object sender, string rawData)
    {
        OnDataReceived(rawData);
    }

    public ICommand OpenCommand { get; set; }
    public ICommand PortsCommand { get; set; }
    public ICommand TestCommand { get; set; }

    /// <summary>
    /// Always Hidden; nothing here changes it.
    /// </summary>
    public Visibility TestVisibility
    {
        get
        {
            return Visibility.Hidden;
        }
    }

    public void OnTest()
    {
        _densInput?.TestPaperLines();
    }

    private bool CanGetPorts()
    {
        return true;
    }

    private void OnGetPorts()
    {
        GetPorts();
    }


    /// <summary>
    /// Needs a non-blank ComPort and a non-null Baud. A blank Baud passes here, but
    /// OnOpenPort(bool) then returns without opening.
    /// </summary>
    private bool CanOpenPort()
    {
        
        if (string.IsNullOrWhiteSpace(ComPort) )
            return false;
        if (Baud == null)
            return false;
        return true;
    }

    /// <summary>
    /// Toggles based on the port's actual state rather than on OpenPort; the real open or close
    /// happens in the OpenPort change callback.
    /// </summary>
    private void OnOpenPort()
    {
        if(Baud==null || ComPort==null)
            return;
        if (_densInput != null && _densInput.IsOpen())
        {
            OpenPort = false;
        }
        else
        {
            OpenPort = true;
        }

        ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();

    }

    /// <summary>
    /// Does nothing when Baud or ComPort is blank, which leaves OpenPort at whatever its caller
    /// assigned.
    /// </summary>
    private void OnOpenPort(bool open)
    {
        if (string.IsNullOrWhiteSpace(Baud) || string.IsNullOrWhiteSpace(ComPort))
            return;
        if (!open)
        {
            if (_densInput == null)
                return;
            _densInput.DataInReceived -= DensInputDataInReceived;
            if (_densInput.ClosePort())
            {
                OpenContent = "Open port";
                lastComport = ComPort;
                // Already false when reached from the callback, so this raises no second callback.
                OpenPort = false;

            }
        }
        else
        {
            if(_densInput==null)
                _densInput = new DensInput();
            // Unhooked first, so a reopen after an unload hooks the handler once.
            _densInput.DataInReceived -= DensInputDataInReceived;
            _densInput.DataInReceived += DensInputDataInReceived;
            // For example, "9600" parses to 9600; text that is not a number throws
            // FormatException.
            var baud = int.Parse(Baud);
            if (_densInput.OpenPort(ComPort, baud))
            {
                OpenContent = "Close port";
                OpenPort = true;
            }
            // A failed open sets OpenPort back, which closes through the callback, so the next
            // click tries again.
            else
                OpenPort = false;
        }

        ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();
    }

    public void Dispose()
    {
        _densInput?.Dispose();
    }
    /// <summary>
    /// Refreshes SerialPorts in place so bound lists see the clear and each add; callers here
    /// ignore the returned count.
    /// </summary>
    private int GetPorts()
    {
        var devicePorts = DensInput.GetPorts();
        SerialPorts.Clear();
        foreach (var port in devicePorts)
        {
            SerialPorts.Add(port);
        }

        return SerialPorts.Count;
    }

    /// <summary>
    /// Builds a new array on every read.
    /// </summary>
    public string[] BaudList => new string[] {"9600", "4800","2400", "300"};

    private int _decimalPlaces = 2;

    public int DecimalPlaces
    {
        get => _decimalPlaces;
        set
        {
            if (value == _decimalPlaces)
                return;
            _decimalPlaces = value;
            OnPropertyChanged();
        }
    }


    public bool Terminal
    {
        get => _terminal;
        set
        {
            if (value == _terminal)
                return;
            _terminal = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Starts as "Open" and becomes "Close port" or "Open port" as the port opens or closes.
    /// </summary>
    private string _openContent = "Open";

    public string OpenContent
    {
        get => _openContent;
        set
        {
            if (value == _openContent)
                return;
            _openContent = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(BackgroundBrush));  
        }
    }

    /// <summary>
    /// Pink while the text contains "Open" (that is, "Open" or "Open port") and green for "Close
    /// port"; a new brush is built on each read.
    /// </summary>
    public SolidColorBrush BackgroundBrush
    {
        get
        {
            if (OpenContent.Contains("Open"))
                return new SolidColorBrush(Colors.LightPink);
            return new SolidColorBrush(Colors.LightGreen);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Also refreshes the Open command's CanExecute after any property notification.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        ((RelayCommand)OpenCommand).NotifyCanExecuteChanged();
    }
}
