/*
 * Runs ModbusTcpComm against a Python Modbus device process on a free loopback port. IClassFixture
 * makes xUnit create one ModbusDevice for the whole class and dispose it afterwards, which kills
 * the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using RalvaVio.Automation.Library.HxDriverLib.Tools;
using Xunit;

namespace HxDriverLib.Tests
{
    /// <summary>
    /// The device stand-in stubs/modbus_device.py on 127.0.0.1 at a free port.
    /// </summary>
    public sealed class ModbusDevice : IDisposable
    {
        private readonly int deviceId;
        public int Port { get; } = FreePort();

        public ModbusDevice()
        {
            // The script's path and the port are passed as arguments. Only the process id is kept,
            // so Dispose can find and kill it later.
            deviceId = Process.Start("/usr/bin/python3", $"\"{Path.Combine(AppContext.BaseDirectory, "modbus_device.py")}\" {Port}").Id;
            // The device is polled up to 100 times, 100 ms apart, which is about 10 seconds in
            // all. If it never answers, the constructor still returns and the tests fail at
            // Connect.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", Port).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick a free port. The listener is stopped right away so the
            // device or a test can bind that port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            Process.GetProcessById(deviceId).Kill();
        }
    }

    public class ModbusTests : IClassFixture<ModbusDevice>
    {
        private readonly ModbusDevice device;

        public ModbusTests(ModbusDevice device)
        {
            this.device = device;
        }

        [Fact]
        public void WritesAndReadsTheDevice()
        {
            ModbusTcpComm comm = new ModbusTcpComm("127.0.0.1", device.Port);
            Assert.True(comm.Connect());

            comm.WriteSingleRegister(1, 3, 1234);
            Assert.Equal(1234, comm.ReadHoldingRegisters(1, 3, 1));
            // This write is not awaited, but the following read expects to see its second value,
            // 8.
            comm.WriteMultipleRegistersAsync(1, 10, new ushort[] { 7, 8, 9 });
            Assert.Equal(8, comm.ReadHoldingRegisters(1, 11, 1));
            Assert.Equal(5, comm.ReadInputRegisters(1, 5, 2));
            comm.WriteSingleCoilAsync(1, 2, true);
            Assert.True(comm.ReadCoils(1, 2, 1));

            comm.Disconnect();
        }

        [Fact]
        public async Task ConnectFailsWhereNothingListensAndReadsAndWritesPastTheRegistersThrow()
        {
            Assert.False(new ModbusTcpComm("127.0.0.1", ModbusDevice.FreePort()).Connect());

            ModbusTcpComm comm = new ModbusTcpComm("127.0.0.1", device.Port);
            Assert.True(comm.Connect());
            // Reading or writing past the device's registers is expected to surface as an
            // IOException. The synchronous calls throw directly, and the asynchronous ones fault
            // their task.
            Assert.Throws<IOException>(() => comm.ReadHoldingRegisters(1, 99, 2));
            Assert.Throws<IOException>(() => comm.WriteSingleRegister(1, 150, 1));
            await Assert.ThrowsAsync<IOException>(() => comm.WriteMultipleRegistersAsync(1, 99, new ushort[] { 1, 2 }));
            await Assert.ThrowsAsync<IOException>(() => comm.WriteSingleCoilAsync(1, 150, true));
            comm.Disconnect();
        }
    }
}
