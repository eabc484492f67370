/*
 * Reads text from a serial port and passes each chunk, unparsed, to DataInReceived subscribers.
 * The Test methods push fixed strings through the same OnDataReceived path, so consumers can be
 * exercised without hardware. OpenPort sets up the port as 8 data bits, no parity, one stop bit
 * and no handshake, and attaches the receive handler. ClosePort and Dispose undo that setup. The
 * SerialPort and the TestPaper fragment counter are static, so every instance shares one port and
 * one fragment cycle.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace DensitometerInput
{
    public class DensInput(): IDisposable
    {
        /// <summary>
        /// Being static, opening, closing or disposing it through one instance affects all
        /// instances.
        /// </summary>
        private static readonly SerialPort Port = new();
        private string InputData;

        public delegate void DataRecDelegate(object sender, string rawData);
        public event DataRecDelegate? DataInReceived;

        /// <summary>
        /// Cycles through 0, 1 and 2 across TestPaper calls; any other value makes TestPaper raise
        /// an empty string.
        /// </summary>
        private static double testPaperFragment = 0;

        /// <summary>
        /// Raises sixteen four-character tokens with no separators, so the consumer must split one
        /// continuous string such as C011M011Y011P011C055.
        /// </summary>
        public void TestPaperInvert()
        {
            StringBuilder sb = new ();
            sb.Append("C011");
            sb.Append("M011");
            sb.Append("Y011");
            sb.Append("P011");
            sb.Append("C055");
            sb.Append("M055");
            sb.Append("Y055");
            sb.Append("P055");
            sb.Append("C111");
            sb.Append("M111");
            sb.Append("Y111");
            sb.Append("P111");
            sb.Append("C222");
            sb.Append("M222");
            sb.Append("Y222");
            sb.Append("P222");

            OnDataReceived(sb.ToString());
        }

        /// <summary>
        /// Uses the same tokens as TestPaperInvert but one per line, ordered from 222 down to 011,
        /// with the 222 group repeated.
        /// </summary>
        public void TestPaperLines()
        {
            StringBuilder sb = new ();
            sb.AppendLine("C222");
            sb.AppendLine("M222");
            sb.AppendLine("Y222");
            sb.AppendLine("P222");

            sb.AppendLine("C222");
            sb.AppendLine("M222");
            sb.AppendLine("Y222");
            sb.AppendLine("P222");

            sb.AppendLine("C111");
            sb.AppendLine("M111");
            sb.AppendLine("Y111");
            sb.AppendLine("P111");

            sb.AppendLine("C055");
            sb.AppendLine("M055");
            sb.AppendLine("Y055");
            sb.AppendLine("P055");

            sb.AppendLine("C011");
            sb.AppendLine("M011");
            sb.AppendLine("Y011");
            sb.AppendLine("P011");

            OnDataReceived(sb.ToString());
        }

        public void TestFilm()
        {
            StringBuilder sb = new ();
            sb.AppendLine("c0.11");
            sb.AppendLine("m0.11");
            sb.AppendLine("y0.11");
            sb.AppendLine("c0.55");
            sb.AppendLine("m0.55");
            sb.AppendLine("y0.55");
            sb.AppendLine("c1.11");
            sb.AppendLine("m1.11");
            sb.AppendLine("y1.11");
            sb.AppendLine("c2.22");
            sb.AppendLine("m2.22");
            sb.AppendLine("y2.22");
            sb.AppendLine("c2.22");
            sb.AppendLine("m2.22");
            sb.AppendLine("y2.22");
            
            OnDataReceived(sb.ToString());
        }

        public void TestReversal()
        {
            StringBuilder sb = new ();
            sb.AppendLine("R111 G222 B333");
            OnDataReceived(sb.ToString());
        }



        /// <summary>
        /// Three successive calls raise "C1.", "69 M1.65" and " Y1.63 ", so a consumer must join
        /// them across events to get "C1.69 M1.65 Y1.63 ".
        /// </summary>
        public void TestPaper()
        {
            StringBuilder sb = new();
            if (testPaperFragment == 0)
            {
                sb.Append("C1.");
                testPaperFragment +=1;
            }
            else if (testPaperFragment == 1)
            {
                sb.Append("69 M1.65");
                testPaperFragment +=1;
            }
            else if (testPaperFragment == 2)
            {
                sb.Append(" Y1.63 ");
                testPaperFragment = 0;
            }
            OnDataReceived(sb.ToString());
        }
        
        public bool IsOpen()
        {
            return Port.IsOpen;
        }

        public bool OpenPort(string portName, int baud)
        {
            // An open port is closed first; if that close fails, the settings stay untouched and
            // false is returned.
            if (Port.IsOpen && !ClosePort()) return false;
            Port.PortName = portName;
            Port.BaudRate = baud;
            // Unsubscribed in ClosePort, and again below when the open fails, so that no reopen
            // raises each byte burst twice.
            Port.DataReceived += _port_DataReceived;
            Port.RtsEnable = true;
            Port.Handshake = Handshake.None;
            Port.DtrEnable = true;
            Port.DataBits = 8;
            Port.StopBits = StopBits.One;
            Port.Parity = Parity.None;

            try
            {
                // Open throws for a bad name, a port already in use or denied access, and each
                // such failure becomes false.
                Port.Open();
                return true;
            }
            catch (Exception)
            {
                Port.DataReceived -= _port_DataReceived;
                return false;
            }
        }

        public bool ClosePort()
        {
            // Unsubscribing before the IsOpen check detaches the handler even when the port is
            // already closed, and that case counts as success.
            Port.DataReceived -= _port_DataReceived;
            if (!Port.IsOpen)
                return true;
            try
            {
                Port.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// SerialPort raises this on a thread-pool thread, so DataInReceived subscribers run off
        /// the caller's thread.
        /// </summary>
        private void _port_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            GetData();
        }
        
        public static string[] GetPorts()
        {
            return SerialPort.GetPortNames();
        }
        private void GetData()
        {
            // ReadExisting returns only what is buffered now, so one reading may span several
            // events, or several readings may share one.
            OnDataReceived(Port.ReadExisting());
        }
        
        public void Dispose()
        {
            if (Port.IsOpen)
                ClosePort();
            Port.Dispose();
            // Blocks the disposing thread for one second after the port is released.
            Thread.Sleep(1000);
        }

        protected virtual void OnDataReceived(string rawData)
        {
            // When there are no subscribers, the data is dropped.
            DataInReceived?.Invoke(this, rawData);
        }
    }
}
