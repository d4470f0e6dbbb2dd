/*
 * Drives one serial port at 8 data bits, no parity and one stop bit, and reports replies as hex
 * text. Create builds an instance, and Connect opens the port. Write sends either the plain
 * command text or bytes parsed from hex tokens, one writer at a time. On incoming data, the
 * handler runs on the port's event thread: it waits 100 ms, reads every buffered byte, converts
 * them with MathConvert.ByteToHexString, logs the result and passes it to OnDataReceived.
 */
using System;
using System.IO.Ports;
using System.Linq;

namespace RalvaVio.Automation.Library.HxDriverLib.Tools
{
    public class CalrerexMoverSerialHelper
    {
        private string mPortName;
        private int mBaudRate;
        SerialPort mSerialPort;

        /// <summary>
        /// Serializes Write calls only; the receive path takes no lock.
        /// </summary>
        object mWLock = new object();
        /// <summary>
        /// Called on the port's event thread with each received chunk as hex text. When it is null,
        /// data is still read and logged but goes nowhere.
        /// </summary>
        public Action<string> OnDataReceived;

        private string mSendMessage = "";
        private string mRecMessage = "";
        private bool mBusy = false;

        private CalrerexMoverSerialHelper(string port, int baudrate)
        {
            mPortName = port;
            mBaudRate = baudrate;
            mSerialPort = new SerialPort();
            mSerialPort.PortName = port;
            mSerialPort.BaudRate = baudrate;
            mSerialPort.DataBits = 8;
            mSerialPort.StopBits = StopBits.One;
            mSerialPort.Parity = Parity.None;
            // Read timeout of 100 ms; the write timeout keeps its default.
            mSerialPort.ReadTimeout = 100;//ms
            mSerialPort.DataReceived += _serialPort_DataReceived;
        }

        public static CalrerexMoverSerialHelper Create(string port, int baudrate)
        {
            return new CalrerexMoverSerialHelper(port, baudrate);
        }

        public bool IsOpen
        {
            get
            {
                return mSerialPort.IsOpen;
            }
        }

        /// <summary>
        /// With hex set, the command is split on sep and each token is converted from base 16, so
        /// "01 0A FF" becomes the bytes 0x01, 0x0A and 0xFF. A token that is not a hex byte fails
        /// through PLINQ as an AggregateException, which is logged and rethrown.
        /// </summary>
        public void Write(string command, bool hex = false, char sep = ' ')
        {
            lock (mWLock)
            {
                try
                {
                    LogConstant.logger.Print(string.Format("[{0}][Write]{1}", mSerialPort.PortName, command));

                    if (hex == true)
                    {
                        mSendMessage = command.Replace(" ", "");

                        mBusy = true;
                        // AsOrdered keeps the bytes in the order of the pieces.
                        byte[] writeBuffer = command.Split(sep).AsParallel().AsOrdered()
                                                   .Select(x => Convert.ToByte(x, 16))
                                                   .ToArray();
                        mSerialPort.Write(writeBuffer, 0, writeBuffer.Length);
                    }
                    else
                    {
                        mBusy = true;
                        mSendMessage = command;
                        mSerialPort.Write(command);
                    }
                    
                }
                catch (TimeoutException e)
                {
                    LogConstant.logger.AlarmPrint(string.Format("[{0}]串口通信超时:{1}", mSerialPort.PortName, e.ToString()));
                    throw e;
                }
                catch (Exception e)
                {
                    LogConstant.logger.Print(e.ToString());
                    throw e;
                }
            }                       
        }

        /// <summary>
        /// Returns whether the port is open afterwards. Errors from Open are swallowed, so a
        /// failure shows only as false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!IsOpen)
                {
                    mSerialPort.Open();
                }
            }
            catch
            {}

            return IsOpen;
        }

        /// <summary>
        /// Returns true when the port is already closed, and false only if Close throws.
        /// </summary>
        public bool DisConnect()
        {
            try
            {
                if (IsOpen)
                {
                    mSerialPort.Close();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void _serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            
            if (IsOpen == false) return;            

            // The pause lets the rest of a reply arrive, so it is usually read and reported as one
            // chunk.
            System.Threading.Thread.Sleep(100);

            ReceiveData();
        }
        private void ReceiveData()
        {
            int t = mSerialPort.BytesToRead;
            byte[] buffer = new byte[t];
            int res = mSerialPort.Read(buffer, 0, t);

            // No callback fires when nothing was buffered.
            if (res <= 0) return;
            string retValue = MathConvert.ByteToHexString(buffer);

            // Bytes that arrive after the Read are discarded and never reach the callback.
            mSerialPort.DiscardInBuffer();

            LogConstant.logger.Print(string.Format("[{0}][Read]{1}", mSerialPort.PortName, retValue));

            OnDataReceived?.Invoke(retValue);
        }

    }


}
