/*
 * Keeps the address of a Modbus TCP device and, after Connect, forwards register and coil calls to
 * a ModbusIpMaster built over a TcpClient. Connect must succeed before any other call, because it
 * is the only place master is set; Disconnect disposes the master and closes the socket. Integer
 * arguments are cast down to the byte and ushort the protocol uses, and each read method asks for
 * nOp items but returns only the first.
 */
using Modbus.Device;
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace RalvaVio.Automation.Library.HxDriverLib.Tools
{
    public class ModbusTcpComm
    {
        private TcpClient mClient;
        private ModbusIpMaster master;
        private string mIPAddress;
        private int mPortNumber;
        public ModbusTcpComm(string ip, int port)
        {
            mIPAddress = ip;
            mPortNumber = port;
        }
        public bool Connect()
        {
            try
            {
                // Every Connect builds a fresh client, so the class can connect again after
                // Disconnect.
                mClient = new TcpClient();
                // Socket sends and receives fail after 2,000 ms.
                mClient.SendTimeout = 2000;
                mClient.ReceiveTimeout = 2000;
                // IPAddress.Parse accepts only a literal address, not a host name; a bad address
                // throws here, and the catch returns false.
                mClient.Connect(System.Net.IPAddress.Parse(mIPAddress), mPortNumber);
                master = ModbusIpMaster.CreateIp(mClient);
                return true;
            }
            catch (Exception ex)
            {
                mClient.Close();
                LogConstant.logger.Print(string.Format("ValveSet failed to connect to {0}, {1}", mIPAddress + "," + mPortNumber, ex.ToString()));
                return false;
            }
        }
        public void Disconnect()
        {
            master.Dispose();
            mClient.Close();
        }
        public void WriteSingleRegister(int slaveAdd, int startAdd, ushort value)
        {
            // Waits for the write, so a write error is thrown to the caller.
            master.WriteSingleRegisterAsync((byte)slaveAdd, (ushort)startAdd, value).GetAwaiter().GetResult();
        }
        public Task WriteMultipleRegistersAsync(int slaveAdd, int startAdd, ushort[] values)
        {
            // The task is returned without awaiting it, so a failure surfaces only when the caller
            // awaits the task.
            return master.WriteMultipleRegistersAsync((byte)slaveAdd, (ushort)startAdd, values);
        }
        public ushort ReadHoldingRegisters(int slaveAdd, int startAdd, int nOp)
        {
            // The casts are unchecked, so out-of-range values wrap: a slaveAdd of 256 becomes unit
            // 0, and a startAdd of 65,536 becomes register 0.
            ushort[] ret = master.ReadHoldingRegisters((byte)slaveAdd, (ushort)startAdd, (ushort)nOp);
            // Only the first of the nOp registers read is returned, so nOp greater than 1 fetches
            // values that are then dropped.
            return ret[0];
        }
        public ushort ReadInputRegisters(int slaveAdd, int startAdd, int nOp)
        {
            ushort[] ret = master.ReadInputRegisters((byte)slaveAdd, (ushort)startAdd, (ushort)nOp);
            return ret[0];
        }
        public bool ReadCoils(int slaveAdd, int startAdd, int nOp)
        {
            var ret = master.ReadCoils((byte)slaveAdd, (ushort)startAdd, (ushort)nOp);
            // ReadCoils yields one bool per coil, and only the first coil's state is returned.
            return ret[0];
        }
        public Task WriteSingleCoilAsync(int slaveAdd, int startAdd, bool value)
        {
            return master.WriteSingleCoilAsync((byte)slaveAdd, (ushort)startAdd, value);
        }
    }
}
