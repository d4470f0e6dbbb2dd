/*
 * Converts between integers, hex text and byte arrays, and computes MD5 digests and 16-bit CRCs.
 * The CRC methods take bytes directly or first decode a hex string through
 * MathConvert.HexStringToBytes. They all run the same reflected CRC-16 loop, starting at 0xFFFF
 * with polynomial 0xA001, which are the CRC-16/MODBUS parameters. They then return the two result
 * bytes, or their hex text via ByteToHexString, low byte first or high byte first.
 */
using System;
using System.Text;

namespace RalvaVio.Automation.Library.HxDriverLib {
    /// <summary>
    /// 进制转换,A-F参与运算,小写A-F将自动转换为大写A-F;
    /// </summary>
    public class MathConvert
    {
        /// <summary>
        /// 十进制转十六进制;
        /// </summary>
        /// <param name="DecValue"></param>
        /// <param name="minLen">最小格式化长度,不设置格式化时,传入0</param>
        /// <returns></returns>
        public static string DecToHex(int DecValue,int minLen = 2)
        {
            // {0:X} gives uppercase hex without padding, e.g. 10 → "A" → "0A", and 4096 → "1000",
            // never cut to minLen. A negative value prints as its 32-bit two's complement, e.g. -1
            // → "FFFFFFFF", so 'F' padding only adds digits when minLen exceeds 8. Zero passes
            // both checks: the first pads it to "00", and the second then changes nothing.
            String hex = String.Format("{0:X}", DecValue);
            if (DecValue >= 0)
                hex = hex.PadLeft(minLen, '0');
            if (DecValue <= 0)
                hex = hex.PadLeft(minLen, 'F');
            return hex;
        }

        /// <summary>
        /// 十六进制转十进制;
        /// </summary>
        /// <param name="HexValue"></param>
        /// <returns></returns>
        public static int HexToDec(String HexValue)
        {
            // Accepts upper- or lowercase digits and an optional 0x prefix. Values above 7FFFFFFF
            // wrap to negatives, e.g. "FFFFFFFF" → -1. More than 8 digits, or a non-hex character,
            // throws.
            return Convert.ToInt32(HexValue, 16);
        }

        #region Byte字节转为HexString16进制字串
        /// <summary>
        /// Byte字节转为HexString16进制字串;
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static String ByteToHexString(Byte[] bytes)
        {
            String strResult = string.Empty;
            try
            {
                // A null array gives an empty string. Each byte becomes two uppercase digits, e.g.
                // {0x0A, 0xFF} → "0AFF".
                if (bytes != null)
                {
                    for (int i = 0; i < bytes.Length; i++)
                    {
                        strResult += bytes[i].ToString("X2");
                    }
                }
            }
            catch
            {
                strResult = string.Empty;
            }
            return strResult;
        }
        #endregion

        #region HexString16进制字串 (字节间不应有间隔字符)转为Byte字节数组
        /// <summary>
        /// HexString16进制字串 (字节间不应有间隔字符)转为Byte字节数组;
        /// 切记要将字节间的间隔字符去掉
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static Byte[] HexStringToBytes(String hex)
        {
            // The length is halved with integer division, so a trailing odd character is ignored.
            // A null string throws here, outside the try block.
            Byte[] bytes = new Byte[(hex.Length / 2)];
            for (int i = 0; i < bytes.Length; i++)
            {
                // A pair that is not valid hex leaves its byte at 0 and parsing continues, e.g.
                // "0GFF" → {0x00, 0xFF}.
                try
                {
                    // Convert the number expressed in base-16 to an integer.
                    bytes[i] = Byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
                }
                catch
                {
                    //Fill in with emtpy bytes
                }
            }
            return bytes;
        }
    }
    #endregion

    /// <summary>
    /// encrypt methods,md5 etc...
    /// 用到CRC16算法，算法解析请参考资料
    /// </summary>
    public class Encrypt
    {
        /// <summary>
        /// md5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String md5(String str)
        {
            try
            {
                // The 16-byte digest becomes 32 lowercase hex characters. If anything throws, such
                // as GetBytes on a null input, the message goes to the console and the input
                // string is returned unchanged.
                System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                Byte[] bytes = UTF8Encoding.UTF8.GetBytes(str);
                Byte[] hashBytes = md5.ComputeHash(bytes);
                md5.Clear();
                {
                    String m_hex = "";
                    for (int i = 0; i < hashBytes.Length; i++)
                    {
                        // ToString("X") drops a leading zero, so the padding keeps every byte at
                        // two characters before the whole text is lowercased.
                        m_hex += hashBytes[i].ToString("X").PadLeft(2, '0');
                    }
                    str = m_hex.ToLower();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return str;
        }

        /// <summary>
        /// CR16低位在前
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static Byte[] CRC16LH(string hexStr)
        {
            // Hex input goes through HexStringToBytes, so its rules apply: an odd trailing
            // character is dropped, and an unparsable pair counts as a zero byte.
            var pDataBytes = MathConvert.HexStringToBytes(hexStr);
            UInt16 crc = 0xFFFF;
            UInt16 polynomial = 0xA001;//0xA001
            for (int i = 0; i < pDataBytes.Length; i++)
            {
                // Each byte is XORed into the low end and shifted out to the right one bit at a
                // time. This is the reflected form, which uses 0xA001 in place of 0x8005.
                crc ^= pDataBytes[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (UInt16)(crc >> 1);
                        crc = (UInt16)(crc ^ polynomial);
                    }
                    else
                    {
                        crc = (UInt16)(crc >> 1);
                    }
                }
            }
            // BitConverter follows the machine's byte order. On a little-endian machine the low
            // byte comes first, which is the order this method is named for.
            var result = BitConverter.GetBytes(crc);
            return result;
        }

        /// <summary>
        /// CRC16
        /// </summary>
        /// <param name="pDataBytes"></param>
        /// <returns></returns>
        public static Byte[] CRC16LH(Byte[] pDataBytes)
        {
            // Runs the same loop as the string overload on the given bytes. A null array throws on
            // Length.
            UInt16 crc = 0xFFFF;
            UInt16 polynomial = 0xA001;//0xA001
            for (int i = 0; i < pDataBytes.Length; i++)
            {
                crc ^= pDataBytes[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (UInt16)(crc >> 1);
                        crc = (UInt16)(crc ^ polynomial);
                    }
                    else
                    {
                        crc = (UInt16)(crc >> 1);
                    }
                }
            }
            var result = BitConverter.GetBytes(crc);
            return result;
        }

        #region CRC16

        /// <summary>
        /// CRC16(高位在前) 返回16进制字符串
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static string CRC16HLHexStr(string hexStr)
        {
            var pDataBytes = MathConvert.HexStringToBytes(hexStr);
            UInt16 crc = 0xFFFF;
            UInt16 polynomial = 0xA001;//0xA001
            for (int i = 0; i < pDataBytes.Length; i++)
            {
                crc ^= pDataBytes[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (UInt16)(crc >> 1);
                        crc = (UInt16)(crc ^ polynomial);
                    }
                    else
                    {
                        crc = (UInt16)(crc >> 1);
                    }
                }
            }

            var result = BitConverter.GetBytes(crc);
            // Swapping the two bytes puts the high byte first on a little-endian machine.
            Array.Reverse(result);
            // Four hex characters, high byte first, e.g. 0x4B37 → "4B37".
            return MathConvert.ByteToHexString(result);
        }

        /// <summary>
        /// CRC16(低位在前) 返回16进制字符串
        /// </summary>
        /// <param name="hexStr"></param>
        /// <returns></returns>
        public static string CRC16LHHexStr(string hexStr)
        {
            var pDataBytes = MathConvert.HexStringToBytes(hexStr);
            UInt16 crc = 0xFFFF;
            UInt16 polynomial = 0xA001;//0xA001
            for (int i = 0; i < pDataBytes.Length; i++)
            {
                crc ^= pDataBytes[i];

                for (int j = 0; j < 8; j++)
                {
                    if ((crc & 1) == 1)
                    {
                        crc = (UInt16)(crc >> 1);
                        crc = (UInt16)(crc ^ polynomial);
                    }
                    else
                    {
                        crc = (UInt16)(crc >> 1);
                    }
                }
            }
            // Returns the low byte first. Example: the bytes of ASCII "123456789" (hex
            // 313233343536373839) give crc 0x4B37, which becomes the string "374B".
            var result = BitConverter.GetBytes(crc);
            return MathConvert.ByteToHexString(result);
        }
        #endregion
    }
}
