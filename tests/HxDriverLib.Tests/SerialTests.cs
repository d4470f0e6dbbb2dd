/*
 * Drives SerialHelper, SerialHelperEx and CalrerexMoverSerialHelper over a pair of linked
 * pseudo-terminals. The fixture's Device end plays the instrument: it reads exactly what each
 * class sent and writes replies for it to read. One pair serves the whole class, so each test
 * starts by discarding input left over from the previous one.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using RalvaVio.Automation.Library.HxDriverLib;
using RalvaVio.Automation.Library.HxDriverLib.Tools;
using Xunit;

namespace HxDriverLib.Tests
{
    /// <summary>
    /// A pair of linked pseudo-terminals made by socat: the class under test opens Port, and the
    /// test plays the device on the other end through Device.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly int socatId;
        public string Port { get; }
        public SerialPort Device { get; }

        public PtyPair()
        {
            string dir = Directory.CreateTempSubdirectory("hxdriverlib").FullName;
            Port = Path.Combine(dir, "A");
            string device = Path.Combine(dir, "B");
            // With raw and echo=0, bytes cross unchanged and nothing is echoed back. The link
            // options make socat create the two paths that the tests open.
            socatId = Process.Start("socat", $"pty,raw,echo=0,link={Port} pty,raw,echo=0,link={device}").Id;
            // Waits up to 100 × 50 ms for both links to appear.
            for (int i = 0; i < 100 && !(File.Exists(Port) && File.Exists(device)); i++)
                Thread.Sleep(50);
            // With this timeout, Receive fails after 5 seconds instead of hanging when bytes never
            // arrive.
            Device = new SerialPort(device) { ReadTimeout = 5000 };
            Device.Open();
        }

        public byte[] Receive(int count)
        {
            byte[] buffer = new byte[count];
            for (int n = 0; n < count; )
                n += Device.Read(buffer, n, count - n);
            return buffer;
        }

        public void Dispose()
        {
            Device.Close();
            Process.GetProcessById(socatId).Kill();
        }
    }

    public class SerialTests : IClassFixture<PtyPair>
    {
        private readonly PtyPair pty;

        public SerialTests(PtyPair pty)
        {
            this.pty = pty;
            // xUnit builds this class once per test, so the discard runs before every test.
            pty.Device.DiscardInBuffer();
        }

        [Fact]
        public void SerialHelperWritesAndReads()
        {
            SerialHelper port = SerialHelper.Create(pty.Port, 9600);
            Assert.True(port.Open());
            try
            {
                port.Write("PING\n");
                port.Write("01 03 0A", true);
                port.Write(new byte[] { 9, 8, 7 }, 1, 2);
                // "PING\n" is 5 bytes, the hex text "01 03 0A" becomes 3 bytes, and offset 1 with
                // count 2 sends 8 and 7. That makes 10 bytes in all.
                Assert.Equal(Encoding.ASCII.GetBytes("PING\n\x01\x03\x0A\x08\x07"), pty.Receive(10));

                pty.Device.Write("OK\n");
                // Read returns the line without its "\n".
                Assert.Equal("OK", port.Read());
                pty.Device.Write(new byte[] { 0x10, 0x20, 0x30 }, 0, 3);
                // The pause lets all three bytes arrive, so a single Read returns 3 and the fourth
                // slot stays 0.
                Thread.Sleep(200);
                byte[] bytes = new byte[4];
                Assert.Equal(3, port.Read(bytes, 0, 4));
                Assert.Equal(new byte[] { 0x10, 0x20, 0x30, 0 }, bytes);
                pty.Device.Write(new byte[] { 0x40 }, 0, 1);
                Assert.Equal(0x40, port.ReadByte());

                pty.Device.Write("stale");
                Thread.Sleep(200);
                // ClearCache must drop "stale", so the next byte read is 'Z'.
                port.ClearCache();
                pty.Device.Write("Z");
                Assert.Equal('Z', port.ReadByte());
            }
            finally
            {
                port.Close();
            }
        }

        [Fact]
        public void SerialHelperExRaisesReceivedTextAndReads()
        {
            SerialHelperEx port = SerialHelperEx.Create(pty.Port, 9600);
            StringBuilder received = new StringBuilder();
            // The lock is needed because the callback runs on a thread other than the test's.
            port.OnDataReceived = text => { lock (received) received.Append(text); };
            Assert.True(port.Open());
            try
            {
                port.StartReceive();
                pty.Device.Write("AB\r\nCD\r\n");
                // Waits up to 5 seconds for the six characters that are expected.
                for (int i = 0; i < 50 && received.Length < 6; i++)
                    Thread.Sleep(100);
                port.StopReceive();
                pty.Device.Write("EF\n");
                Thread.Sleep(300);
                // "\r\n" reaches the callback as "\n".
                Assert.Equal("AB\nCD\n", received.ToString());
                // After StopReceive, "EF\n" is no longer taken by the callback and stays for
                // ReadLine.
                Assert.Equal("EF", port.ReadLine());

                port.WriteStr("GO");
                port.WriteHex("0A FF");
                port.WriteBytes(new byte[] { 1, 2, 3 }, 1, 2);
                // The expected bytes are 2 of text, 2 from the hex string, and 2 from offset 1 of
                // the array.
                Assert.Equal(new byte[] { (byte)'G', (byte)'O', 0x0A, 0xFF, 2, 3 }, pty.Receive(6));

                pty.Device.Write(new byte[] { 0x7E, 1, 2 }, 0, 3);
                Thread.Sleep(200);
                Assert.Equal(0x7E, port.ReadByte());
                byte[] bytes = new byte[3];
                // ReadBytes returns only the 2 bytes waiting and leaves the third slot at 0.
                Assert.Equal(2, port.ReadBytes(bytes, 0, 3));
                Assert.Equal(new byte[] { 1, 2, 0 }, bytes);

                pty.Device.Write("stale");
                Thread.Sleep(200);
                port.ClearCache();
                pty.Device.Write("Z");
                Assert.Equal('Z', port.ReadByte());
            }
            finally
            {
                port.Close();
            }
        }

        [Fact]
        public void MoverSendsHexAndReportsRepliesAsHex()
        {
            CalrerexMoverSerialHelper mover = CalrerexMoverSerialHelper.Create(pty.Port, 9600);
            string reply = null;
            ManualResetEventSlim replied = new ManualResetEventSlim();
            mover.OnDataReceived = hex => { reply = hex; replied.Set(); };
            Assert.True(mover.Connect());
            try
            {
                mover.Write("01 03 00 00 00 01 84 0A", true);
                mover.Write("HOME\r");
                // The hex string gives 8 bytes and "HOME\r" gives 5, so 13 in all. Latin1 turns
                // each character into one byte, including 0x84.
                Assert.Equal(Encoding.Latin1.GetBytes("\x01\x03\x00\x00\x00\x01\x84\x0AHOME\r"), pty.Receive(13));

                pty.Device.Write(new byte[] { 0x01, 0x03, 0x02, 0x00, 0x64 }, 0, 5);
                Assert.True(replied.Wait(5000));
                // Received bytes are reported as uppercase hex with no separators.
                Assert.Equal("0103020064", reply);
            }
            finally
            {
                Assert.True(mover.DisConnect());
            }
            // IsOpen reads false once DisConnect has run in the finally block.
            Assert.False(mover.IsOpen);
        }

        [Fact]
        public void MissingPortsDoNotOpenAndBadHexSendsNothing()
        {
            string missing = pty.Port + ".missing";
            Assert.False(SerialHelper.Create(missing, 9600).Open());
            Assert.False(SerialHelperEx.Create(missing, 9600).Open());
            Assert.False(CalrerexMoverSerialHelper.Create(missing, 9600).Connect());

            SerialHelper port = SerialHelper.Create(pty.Port, 9600);
            Assert.True(port.Open());
            try
            {
                // Text that is not hex must throw.
                Assert.ThrowsAny<Exception>(() => port.Write("01 ZZ 03", true));
            }
            finally
            {
                port.Close();
            }
            SerialHelperEx portEx = SerialHelperEx.Create(pty.Port, 9600);
            Assert.True(portEx.Open());
            try
            {
                Assert.ThrowsAny<Exception>(() => portEx.WriteHex("01 ZZ 03"));
            }
            finally
            {
                portEx.Close();
            }
            CalrerexMoverSerialHelper mover = CalrerexMoverSerialHelper.Create(pty.Port, 9600);
            Assert.True(mover.Connect());
            try
            {
                Assert.ThrowsAny<Exception>(() => mover.Write("01 ZZ 03", true));
            }
            finally
            {
                mover.DisConnect();
            }
            Thread.Sleep(200);
            // No byte reached the device, so each bad hex string was rejected before anything was
            // written.
            Assert.Equal(0, pty.Device.BytesToRead);
        }
    }
}
