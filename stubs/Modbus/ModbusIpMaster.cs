// Stand-in for the NModbus4 client, which is not served here: a Modbus TCP master written from the
// Modbus specification, holding only the members that the library calls.
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Modbus.Device
{
    public class ModbusIpMaster : IDisposable
    {
        private readonly NetworkStream stream;
        private readonly object queueLock = new object();
        private Task lastTransaction = Task.CompletedTask;
        private ushort transactionId;

        private ModbusIpMaster(TcpClient tcpClient)
        {
            stream = tcpClient.GetStream();
        }

        public static ModbusIpMaster CreateIp(TcpClient tcpClient)
        {
            return new ModbusIpMaster(tcpClient);
        }

        /// <summary>
        /// This stub never checks numberOfPoints, while NModbus4 throws ArgumentException when more
        /// than 125 registers are requested.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToRegisters(Enqueue(slaveAddress, Request(3, startAddress, numberOfPoints)).GetAwaiter().GetResult(), numberOfPoints);
        }

        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return ToRegisters(Enqueue(slaveAddress, Request(4, startAddress, numberOfPoints)).GetAwaiter().GetResult(), numberOfPoints);
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] reply = Enqueue(slaveAddress, Request(1, startAddress, numberOfPoints)).GetAwaiter().GetResult();
            bool[] coils = new bool[numberOfPoints];
            for (int i = 0; i < coils.Length; i++)
                coils[i] = ((reply[2 + i / 8] >> (i % 8)) & 1) == 1;
            return coils;
        }

        public Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value)
        {
            return Enqueue(slaveAddress, Request(6, registerAddress, value));
        }

        public Task WriteSingleCoilAsync(byte slaveAddress, ushort coilAddress, bool value)
        {
            return Enqueue(slaveAddress, Request(5, coilAddress, value ? (ushort)0xFF00 : (ushort)0));
        }

        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            byte[] pdu = new byte[6 + data.Length * 2];
            Array.Copy(Request(16, startAddress, (ushort)data.Length), pdu, 5);
            pdu[5] = (byte)(data.Length * 2);
            for (int i = 0; i < data.Length; i++)
            {
                pdu[6 + i * 2] = (byte)(data[i] >> 8);
                pdu[7 + i * 2] = (byte)data[i];
            }
            return Enqueue(slaveAddress, pdu);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        /// <summary>
        /// Function code followed by two big-endian words: an address and a count or value.
        /// </summary>
        private static byte[] Request(byte function, ushort address, ushort value)
        {
            return new byte[] { function, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value };
        }

        private static ushort[] ToRegisters(byte[] reply, int count)
        {
            ushort[] registers = new ushort[count];
            for (int i = 0; i < count; i++)
                registers[i] = (ushort)((reply[2 + i * 2] << 8) | reply[3 + i * 2]);
            return registers;
        }

        /// <summary>
        /// Each transaction starts when the one called before it has ended, whatever its outcome.
        /// </summary>
        private Task<byte[]> Enqueue(byte slaveAddress, byte[] pdu)
        {
            lock (queueLock)
            {
                Task<byte[]> transaction = lastTransaction.ContinueWith(_ => Transact(slaveAddress, pdu), TaskScheduler.Default);
                lastTransaction = transaction;
                return transaction;
            }
        }

        /// <summary>
        /// Sends the PDU behind an MBAP header and returns the reply's PDU.
        /// </summary>
        private byte[] Transact(byte slaveAddress, byte[] pdu)
        {
            ushort id = ++transactionId;
            byte[] frame = new byte[7 + pdu.Length];
            frame[0] = (byte)(id >> 8);
            frame[1] = (byte)id;
            frame[4] = (byte)((pdu.Length + 1) >> 8);
            frame[5] = (byte)(pdu.Length + 1);
            frame[6] = slaveAddress;
            pdu.CopyTo(frame, 7);
            stream.Write(frame, 0, frame.Length);

            byte[] header = new byte[7];
            stream.ReadExactly(header, 0, header.Length);
            byte[] reply = new byte[((header[4] << 8) | header[5]) - 1];
            stream.ReadExactly(reply, 0, reply.Length);
            if (((header[0] << 8) | header[1]) != id)
                throw new IOException($"Modbus reply to transaction {(header[0] << 8) | header[1]} received for {id}");
            // A Modbus exception reply becomes an IOException in this stub, while NModbus4 throws
            // its SlaveException.
            if (reply[0] == (pdu[0] | 0x80))
                throw new IOException($"Modbus device answered function {pdu[0]} with exception code {reply[1]}");
            if (reply[0] != pdu[0])
                throw new IOException($"Modbus reply has function {reply[0]} for request function {pdu[0]}");
            return reply;
        }
    }
}
