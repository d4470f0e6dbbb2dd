/*
 * Wraps one System.IO.Ports.SerialPort for text or binary exchange with a device. Create builds a
 * configured port that is not yet open; Open must succeed before reads or writes, and Close ends
 * the session. Writes share one lock, while reads and buffer clearing share another. As a result,
 * a read and a write can run at once, but two reads or two writes on the same instance take turns.
 * Read and write errors are logged through LogConstant.logger and rethrown, whereas Open logs and
 * returns false.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.IO;

namespace RalvaVio.Automation.Library.HxDriverLib {
    /// <summary>
    /// #######################################################################
    ///  //串行适配器485通讯;9.6宽带,8位数据,1位停止,无奇偶校验,无流量控制；
    ///  ***缓冲区内字数.承载符数量大于等于系统串行适配器的容量时，才启动多机通讯时.串行适配器才能正常工作；
    /// 
    /// 
    /// #######################################################################
    /// 例子:
    ///         SerialHelper m_port = SerialHelper.Create(PortName, BaudRate);
    ///			if (m_port.Open () == true)
    ///				m_port.Close ();
    /// #######################################################################
    /// </summary>
    public class SerialHelper
    {
        /// <summary>
        /// 端口名称
        /// </summary>
        public string PortName { get { return serialPort.PortName; } }

        /// <summary>
        /// Taken by both Write overloads, so whole buffers from different threads are sent one
        /// after another rather than interleaved.
        /// </summary>
        private object m_wLock = new object();//写锁
        /// <summary>
        /// Taken by the three Read methods and ClearCache.
        /// </summary>
        private object m_rLock = new object();//读锁

        private SerialPort serialPort;
        /// <summary>
        /// Only sets properties; nothing touches the device until Open. ReadTimeout is in
        /// milliseconds, so reads wait up to 100 seconds before a TimeoutException. WriteTimeout
        /// keeps SerialPort's default, which is infinite.
        /// </summary>
        private SerialHelper(string port, int baudrate, int databits, StopBits stopbits, Parity parity)
        {
            //串行适配器485通讯;9.6宽带,8位数据,1位停止,无奇偶校验,无流量控制；
            //缓冲区内字数.承载符数量大于等于系统串行适配器的容量时，才启动多机通讯时.串行适配器才能正常工作；
            serialPort = new SerialPort();
            serialPort.PortName = port;
            serialPort.BaudRate = baudrate;
            serialPort.DataBits = databits;
            serialPort.StopBits = stopbits;
            serialPort.Parity = parity;
            serialPort.ReadTimeout = 100000;
        }

        /// <summary>
        /// 获取连接
        /// </summary>
        /// <param name="port"></param>
        /// <param name="baudrate"></param>
        /// <returns></returns>
        public static SerialHelper Create(string port, int baudrate, int databits = 8, StopBits stopbits = StopBits.One, Parity parity = Parity.None)
        {
            return new SerialHelper(port, baudrate, databits, stopbits, parity);
        }
        

        /// <summary>
        /// 打开端口
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            //打开通讯端口，严重时应禁用串行适配器；
            try
            {
                // An already open port counts as success, so a second Open returns true without
                // reopening it.
                if (!IsOpen)
                {
                    serialPort.Open();
                    serialPort.ReadTimeout = 100000;
                }
                return true;
            }
            catch (UnauthorizedAccessException e)
            {
                // Access is denied, for example, when another process holds the port. The error is
                // logged and reported as false instead of thrown.
                LogConstant.logger.Print(string.Format("无法打开串口连接-证权限错误:{0}", e.ToString()));
                return false;
            }
            catch (IOException e)
            {
                LogConstant.logger.Print(string.Format("无法打开串口连接-IO通信错误:{0}", e.ToString()));
                return false;
            }
            catch (Exception e)
            {
                LogConstant.logger.Print(string.Format("无法打开串口连接:{0}", e.ToString()));
                return false;
            }
        }

        /// <summary>
        /// 关闭端口
        /// </summary>
        public void Close()
        {
            //关通讯端口；
            if (IsOpen)
            {
                serialPort.Close();
            }
        }

        /// <summary>
        /// 端口是否打开
        /// </summary>
        public bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }

        /// <summary>
        /// 写字符串
        /// </summary>
        /// <param name="command"></param>
        /// <param name="hex"></param>
        /// <param name="sep"></param>
        public void Write(string command, bool hex = false, char sep = ' ')
        {
            lock (m_wLock)
            {
                try
                {
                    if (hex)
                    {
                        // In hex mode the text is split on sep and each token is read as one
                        // base-16 byte, e.g. "01 03 0A" → {0x01, 0x03, 0x0A}. AsOrdered keeps the
                        // bytes in input order despite the parallel conversion. A token that is
                        // empty, above FF or not hex makes the query throw; PLINQ wraps that in an
                        // AggregateException, which is then logged and rethrown.
                        byte[] buffer = command.Split(sep).AsParallel().AsOrdered().Select(x => Convert.ToByte(x, 16)).ToArray();
                        serialPort.Write(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        // Text mode sends the string encoded with the port's Encoding, which is
                        // ASCII unless changed.
                        serialPort.Write(command);
                    }
                }
                catch (TimeoutException ex)
                {
                    LogConstant.logger.Print(string.Format("串口通信超时:{0}", ex.ToString()));
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogConstant.logger.Print(ex.ToString());
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 写字节
        /// </summary>
        /// <param name="command"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public void Write(byte[] command, int offset, int length)
        {
            lock (m_wLock)
            {
                try
                {
                    // Sends length bytes starting at offset. A closed port or out-of-range offsets
                    // raise an exception here, which is logged and rethrown.
                    serialPort.Write(command, offset, length);
                }
                catch (TimeoutException ex)
                {
                    LogConstant.logger.Print(string.Format("串口通信超时:{0}", ex.ToString()));
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogConstant.logger.Print(ex.ToString());
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 读字符串
        /// </summary>
        /// <returns></returns>
        public string Read()
        {
            lock (m_rLock)
            {
                try
                {
                    // Blocks until the port's NewLine sequence ("\n" by default) arrives or 100
                    // seconds pass. The returned text excludes the newline.
                    string ret = serialPort.ReadLine();
                    return ret;
                }
                catch (TimeoutException ex)
                {
                    LogConstant.logger.Print(string.Format("串口通信超时:{0}", ex.ToString()));
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogConstant.logger.Print(ex.ToString());
                    throw ex;
                }
            }
        }
        /// <summary>
        /// 读字节
        /// </summary>
        /// <param name="b"></param>
        /// <param name="offset"></param>
        /// <param name="count"></param>
        public int Read(byte[] b, int offset, int count)
        {
            lock (m_rLock)
            {
                try
                {
                    // SerialPort.Read may return after filling fewer than count bytes; that number
                    // is returned.
                    return serialPort.Read(b, offset, count);
                }
                catch (TimeoutException ex)
                {
                    LogConstant.logger.Print(string.Format("串口通信超时:{0}", ex.ToString()));
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogConstant.logger.Print(ex.ToString());
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 读字节
        /// </summary>
        /// <returns></returns>
        public int ReadByte()
        {
            lock (m_rLock)
            {
                try
                {
                    // Blocks for a single byte and returns it as 0–255 in an int. It throws
                    // TimeoutException once the read timeout passes.
                    var ret = serialPort.ReadByte();
                    return ret;
                }
                catch (TimeoutException ex)
                {
                    LogConstant.logger.Print(string.Format("串口通信超时:{0}", ex.ToString()));
                    throw ex;
                }
                catch (Exception ex)
                {
                    LogConstant.logger.Print(ex.ToString());
                    throw ex;
                }
            }
        }

        /// <summary>
        /// 清除串口的接收缓冲区内容
        /// </summary>
        public void ClearCache()
        {
            // Taking the read lock keeps received bytes from being discarded while another thread
            // is inside one of the Read methods.
            lock (m_rLock)
            {
                serialPort.DiscardInBuffer();
            }
        }
    }
}
