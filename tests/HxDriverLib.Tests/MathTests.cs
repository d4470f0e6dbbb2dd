/*
 * Checks MathConvert's hex conversions and Encrypt's MD5 and CRC16 helpers against fixed expected
 * values.
 */
using RalvaVio.Automation.Library.HxDriverLib;
using Xunit;

namespace HxDriverLib.Tests
{
    public class MathTests
    {
        [Fact]
        public void ConvertsNumbersAndHexText()
        {
            Assert.Equal("0A", MathConvert.DecToHex(10));
            Assert.Equal(255, MathConvert.HexToDec("ff"));
            Assert.Equal("01AB", MathConvert.ByteToHexString(new byte[] { 0x01, 0xAB }));
            Assert.Equal(new byte[] { 0x01, 0xAB }, MathConvert.HexStringToBytes("01AB"));
        }

        [Fact]
        public void DecToHexPadsNegativesWithFToMinLen()
        {
            // -1 is FFFFFFFF in 32-bit two's complement, and it is padded on the left with F to
            // the minimum length of 10.
            Assert.Equal("FFFFFFFFFF", MathConvert.DecToHex(-1, 10));
            // With no length given, 0 is still padded to two digits.
            Assert.Equal("00", MathConvert.DecToHex(0));
        }

        [Fact]
        public void OddHexTextAndNullBytes()
        {
            // Odd-length text loses its trailing half byte: "ABC" gives only 0xAB.
            Assert.Equal(new byte[] { 0xAB }, MathConvert.HexStringToBytes("ABC"));
            Assert.Equal("", MathConvert.ByteToHexString(null));
        }

        [Fact]
        public void HashesAndChecksums()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encrypt.md5("abc"));
            // The Modbus frame 01 03 00 00 00 0A ends in C5 CD, low byte first.
            Assert.Equal(new byte[] { 0xC5, 0xCD }, Encrypt.CRC16LH("01030000000A"));
            Assert.Equal(new byte[] { 0xC5, 0xCD }, Encrypt.CRC16LH(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A }));
            // HL returns the same CRC with the high byte first, the reverse of the LH form.
            Assert.Equal("CDC5", Encrypt.CRC16HLHexStr("01030000000A"));
            Assert.Equal("C5CD", Encrypt.CRC16LHHexStr("01030000000A"));
        }
    }
}
