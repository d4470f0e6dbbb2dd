/*
 * Reads and writes single key values in Windows INI files through the kernel32 private profile
 * functions. IniGetValue gets the raw text for a section and key, then converts it to the
 * requested type. It uses that type's public static TryParse when one exists and
 * Convert.ChangeType otherwise. IniWriteValue stores the value's ToString() text. Both methods log
 * through the shared LogConstant.logger and stop early when the section or key is null or empty.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RalvaVio.Automation.Library.HxDriverLib {
    public class IniHelper
    {
        #region 用于调用WINDOWS系统函数[和INI操作相关]
        /// <summary>
        /// 以下2个函数就是做INI操作用的函数
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32", CharSet = CharSet.Auto, SetLastError = true)]
        static extern bool WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// With CharSet.Auto the Unicode entry point is used on NT-family Windows. The return value
        /// is the number of characters copied into retVal, not counting the terminating null. When
        /// the key is missing, the def text is copied instead.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        static extern uint GetPrivateProfileString(
                    string section,
                    string key,
                    string def,
                    StringBuilder retVal,
                    int size,
                    string filePath);
        #endregion

        /// <summary>
        /// 读Ini配置文件
        /// </summary>
        /// <typeparam name="T">数据类型</typeparam>
        /// <param name="section">根节点名称</param>
        /// <param name="key">节点名称</param>
        /// <param name="defaultValue">若读取为空时-返回的默认值</param>
        /// <returns></returns>
        public static T IniGetValue<T>(string iniFile, string section, string key, T defaultValue = default(T))
        {
            if (string.IsNullOrEmpty(section)) { LogConstant.logger.Print("未指定节点名称(Section)"); return defaultValue; }
            if (string.IsNullOrEmpty(key)) { LogConstant.logger.Print("未指定节点名称(Key)"); return defaultValue; }

            // The default's text is both the API fallback and the value kept when the call returns
            // 0, so a missing key or an empty value still gets parsed from the default's text. A
            // null default becomes the empty string.
            string strReadLine = defaultValue == null ? string.Empty : defaultValue.ToString();
            StringBuilder sb = new StringBuilder(1024 * 10);


            // The buffer holds 10240 characters, so longer values come back cut short by the API.
            uint resultFlag = GetPrivateProfileString(section, key, strReadLine, sb, 1024 * 10, iniFile);//调用系统函数读取INI文件
            if (resultFlag != 0)//这个判断是为了防止空的时候也返回字符串而不是空
                strReadLine = sb.ToString();
            sb = null;

           
            Type type = typeof(T);
            // 判断类型是不是可空类型
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>))
                type = type.GetGenericArguments()[0];

            // Looks for TryParse(string, out T) on the unwrapped type, which numeric types, bool
            // and DateTime have. Example: Speed=120 read as int gives 120, while Speed=abc fails
            // and returns defaultValue. Types without it, such as string, fall through to
            // Convert.ChangeType.
            var tryParse = type.GetMethod("TryParse", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, Type.DefaultBinder, new Type[] { strReadLine.GetType(), type.MakeByRefType() }, null);
            if (tryParse != null)
            {
                // 通过TryParse转换
                object[] paras = new object[] { strReadLine, Activator.CreateInstance(type) };
                // Invoke writes the out value back into paras[1], which starts as a default
                // instance of the type. That is why the parsed result is read from the array and
                // not from a local.
                bool success = (bool)tryParse.Invoke(null, paras);
                if (success)
                    return (T)paras[1];
                else
                    return defaultValue;
            }
            else
                return (T)Convert.ChangeType(strReadLine, typeof(T));//调用TryParse转换不成功用这个试试
        }

        /// <summary>
        /// 写Ini配置文件
        /// </summary>
        /// <typeparam name="T">数据类型[泛型]</typeparam>
        /// <param name="section">根节点名称</param>
        /// <param name="key">节点名称</param>
        /// <param name="value">节点的值</param>
        public static bool IniWriteValue<T>(string iniFile, string section, string key, T value)
        {
            // The API creates the INI file when it does not exist. The method returns the API's
            // success flag for the write.
            if (string.IsNullOrEmpty(section)) { LogConstant.logger.Print("未指定节点名称(Section)"); return false; }
            if (string.IsNullOrEmpty(key)) { LogConstant.logger.Print("未指定节点名称(Key)"); return false; }

            //调用系统函数写INi文件
            return WritePrivateProfileString(section, key, value.ToString(), iniFile);
        }

    }
}
