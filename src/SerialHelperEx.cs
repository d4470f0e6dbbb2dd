/*
 * Wraps a System.IO.Ports.SerialPort with a factory, open and close calls, locked read and write
 * calls, and an event-driven receive path. Instances come only from Create, because the
 * constructor is private, and the port settings are fixed before Open, which must succeed before
 * any read or write. Writes share one lock and reads share another, so one write and one read can
 * run at once but two writes or two reads cannot. StartReceive hooks the port's DataReceived event
 * so incoming bytes are pushed as text to OnDataReceived. Every read and write method logs and
 * rethrows its exceptions, while Open logs them and returns false.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;

namespace RalvaVio.Automation.Library.HxDriverLib
{
    /// <summary>
    /// RS232
    /// </summary>
    public class SerialHelperEx
    {
        /// <summary>
        /// Receives each chunk of incoming text with carriage returns removed; SerialPort raises
        /// DataReceived on a secondary thread, so this callback does not run on the caller's
        /// thread.
        /// </summary>
        public Action<string> OnDataReceived;
        SerialPort serialPort;
        public string PortName {  get { return this.serialPort.PortName; } }

        /// <summary>
        /// Serializes WriteStr, WriteHex and WriteBytes so that bytes from two concurrent writers
        /// are not interleaved on the wire.
        /// </summary>
        private object m_wLock = new object();
        /// <summary>
        /// Serializes ReadLine, ReadByte, ReadBytes and ClearCache; because it is separate from the
        /// write lock, a read blocked for up to its timeout does not hold up writes.
        /// </summary>
        private object m_rLock = new object();

        private SerialHelperEx(string port, int baudrate, int databits = 8, StopBits stopbits = StopBits.One,
            Parity parity = Parity.None)
        {
            this.serialPort = new SerialPort();
            this.serialPort.PortName = port;
            this.serialPort.BaudRate = baudrate;
            this.serialPort.DataBits = databits;
            this.serialPort.StopBits = stopbits;
            this.serialPort.Parity = parity;
            // Reads wait up to 10,000 ms before throwing TimeoutException; no write timeout is set
            // here, so writes keep the SerialPort default.
            this.serialPort.ReadTimeout = 10000;
        }

        public void StartReceive()
        {
            // Drops bytes already buffered before subscribing, so the callback only sees data that
            // arrives after receiving starts; the port must already be open.
            serialPort.DiscardInBuffer();
            // Each call adds one more subscription and each StopReceive call removes one.
            serialPort.DataReceived += _OnDataReceived;
        }

        public void StopReceive()
        {
            serialPort.DataReceived -= _OnDataReceived;
        }

        private void _OnDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Waits 100 ms so that more of a message can arrive before reading, which lowers how
            // often one message is split across two callbacks.
            System.Threading.Thread.Sleep(100);
            // Takes everything buffered at this moment; when n is 0, nRead is 0 and nothing is
            // logged or reported.
            int n = serialPort.BytesToRead;
            byte[] buf = new byte[n];
            var nRead = serialPort.Read(buf, 0, n);
            if (nRead > 0)
            {
                // ASCII decoding turns any byte above 0x7F into '?'; only '\r' is removed, so a
                // "\r\n" ending arrives as "\n".
                string s = Encoding.ASCII.GetString(buf).Replace("\r", "");
                LogConstant.logger.Print($"[{serialPort.PortName}][Read]{s}");
                OnDataReceived?.Invoke(s);
            }
        }

        /// <summary>
        /// Does not open the port; the defaults give 8 data bits, one stop bit and no parity.
        /// </summary>
        public static SerialHelperEx Create(string port, int baudrate, int databits = 8, StopBits stopbits = StopBits.One,
            Parity parity = Parity.None)
        {
            return new SerialHelperEx(port, baudrate, databits, stopbits, parity);
        }

        public bool Open()
        {
            try
            {
                // Skipping Open on a port that is already open avoids the
                // InvalidOperationException that SerialPort throws, so a second call still returns
                // true.
                if (!IsOpen)
                {
                    serialPort.Open();
                }
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                LogConstant.logger.Print($"无法打开串口连接-证权限错误:{e.ToString()}");
                return false;
            }
            catch (System.IO.IOException e)
            {
                LogConstant.logger.Print($"无法打开串口连接-IO通信错误:{e.ToString()}");
                return false;
            }
            catch (Exception e)
            {
                LogConstant.logger.Print($"无法打开串口连接:{e.ToString()}");
                return false;
            }
        }

        public void Close()
        {
            // The guard lets Close be called again on a closed port with no effect.
            if (IsOpen)
            {
                serialPort.Close();
            }
        }

        public bool IsOpen
        {
            get => serialPort.IsOpen;
        }

        
        public void WriteStr(string command)
        {
            lock (m_wLock)
            {
                try
                {
                    // Encodes the text with the port's Encoding, ASCII by default, and appends no
                    // line terminator.
                    serialPort.Write(command);
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }

        public void WriteHex(string hexCmd, char sep = ' ')
        {
            lock (m_wLock)
            {
                try
                {
                    // Each token must be one hex byte, such as "01 0A FF"; a doubled separator
                    // yields an empty token and Convert.ToByte throws. AsOrdered keeps the bytes
                    // in the order of the tokens.
                    byte[] cmdBytes = hexCmd.Split(sep).AsParallel().AsOrdered().Select(x => Convert.ToByte(x, 16)).ToArray();
                    serialPort.Write(cmdBytes, 0, cmdBytes.Length);
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }

        public void WriteBytes(byte[] command, int offset, int length)
        {
            lock (m_wLock)
            {
                try
                {
                    // SerialPort checks offset and length against the array; a bad range throws
                    // ArgumentException, which the general catch logs and rethrows.
                    serialPort.Write(command, offset, length);
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }

        
        public string ReadLine()
        {
            lock (m_rLock)
            {
                try
                {
                    // Blocks until the port's NewLine, "\n" by default, arrives or 10 s pass; the
                    // returned string does not include the NewLine.
                    string rt = serialPort.ReadLine();
                    return rt;
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }

        
        public int ReadByte()
        {
            lock (m_rLock)
            {
                try
                {
                    // Returns the next byte as a value from 0 to 255, waiting up to the read
                    // timeout for one to arrive.
                    int rt = serialPort.ReadByte();
                    return rt;
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }

        
        public int ReadBytes(byte[] b, int offset, int count)
        {

            lock (m_rLock)
            {
                try
                {
                   // Returns the count actually read, which may be fewer than count.
                   return serialPort.Read(b, offset, count);
                }
                catch (TimeoutException te)
                {
                    LogConstant.logger.Print($"串口通信超时:{te.ToString()}");
                    throw te;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print($"{e.ToString()}");
                    throw e;
                }
            }
        }
        public void ClearCache()
        {
            lock (m_rLock)
            {
                // Discards unread received bytes; holding the read lock stops this from running
                // during a locked read.
                serialPort.DiscardInBuffer();                
            }
        }

    }
}
