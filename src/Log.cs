/*
 * Appends timestamped lines to three daily log files (run, debug and alarm) in a Logs folder
 * beside the assembly. It also offers helpers that find the caller's source location and sort
 * FileInfo and DirectoryInfo arrays. LogConstant exposes one shared LogHelper instance for other
 * code to log through. Each write method builds today's folder, creates it when absent, and
 * appends one line while holding a static lock for that log kind, so same-kind writes from any
 * thread or instance take turns. Write failures are caught, and only their message reaches the
 * console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace RalvaVio.Automation.Library.HxDriverLib {
    public class LogConstant
    {
        /// <summary>
        /// Returns the same static Instance that LogHelper creates in its static initialiser. That
        /// initialiser runs before GetLogHelper executes, so this field refers to a constructed
        /// object.
        /// </summary>
        public static LogHelper logger = LogHelper.GetLogHelper();
    }


    /// <summary>
    /// 日志
    /// 使用方法：LogHelper log = LogHelper.GetLogHelper();
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// 调试日志是否打印
        /// </summary>
        public bool IsPrintDebugLog = true;

        #region 公共静态方法

        /// <summary>
        /// 获取LogHelper
        /// </summary>
        /// <returns></returns>
        internal static LogHelper GetLogHelper()
        {
            return Instance;
        }
        /// <summary>
        /// 获取当前行号
        /// </summary>
        /// <returns></returns>
        public static int GetCurLineNum()
        {
            // Skipping one frame drops this method itself, so frame 0 is the caller and the result
            // is the caller's line. It is 0 when no debug symbols are available for that code.
            StackTrace trace = new StackTrace(1, true);
            return trace.GetFrame(0).GetFileLineNumber();
        }
        /// <summary>
        /// 获取当前源文件名称 
        /// </summary>
        /// <returns></returns>
        public static string GetCurSourceFileName()
        {
            StackTrace trace = new StackTrace(1, true);
            // Uses the same frame choice as GetCurLineNum. The file name is null when no debug
            // symbols are available.
            return trace.GetFrame(0).GetFileName();
        }

        /// <summary>
        /// 启动路径
        /// </summary>
        public string StrStartupPath
        {
            get
            {
                // Uses the folder of the assembly that contains LogHelper, so all three log paths
                // and Print's folder are rooted there. The value is recomputed on every access.
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        /// <summary>
        /// 系统运行日志
        /// </summary>
        public string FileName
        {
            get
            {
                // Gives StartupDir/Logs/yyyyMMdd/InfoLogyyyyMMdd.log, with one folder and one file
                // per day. DateTime.Now is read again on every access.
                return StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd") + "/InfoLog" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            }
        }

        /// <summary>
        /// 调试日志
        /// </summary>
        public string FileNameDebugLog
        {
            get
            {
                return StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd") + "/DebugLog" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            }
        }

        /// <summary>
        /// 报警日志
        /// </summary>
        public string FileNameAlarmLog
        {
            get
            {
                return StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd") + "/AlarmLog" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            }
        }

        /// <summary>
        /// 【在调用日志类的方法之前调用；以记录日志的准确位置】
        /// 获取调试信息,包括调用函数的名称和调用的代码行
        /// </summary>
        public string DebugInfo
        {
            get
            {
                var frame = new StackTrace(true).GetFrame(3);
                return "[" + frame.GetMethod().Name + ":" + frame.GetFileLineNumber() + "]";

            }
        }
        #endregion

        #region 系统运行日志[输出信息、警告信息；默认总是打印]


        /// <summary>
        /// 写系统运行日志
        /// </summary>
        /// <param name="strMsg"></param>
        public void Print(string strMsg)
        {
            // The lock is static and only ever taken in write mode, so it acts as a mutex shared
            // by every LogHelper instance. Run, debug and alarm logs each have their own lock, so
            // writes to different files don't wait on each other.
            LogWriteLock.EnterWriteLock();
            try
            {
                // Each call appends one line made of the local time as yyyy-MM-dd HH:mm:ss.fff in
                // brackets, the message, then a period.
                string path = StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd");

                // The day folder must exist before the writer opens the file, because StreamWriter
                // does not create missing directories.
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                //默认使用UTF-8 编码格式进行文件输出，不然会出现乱码
                //文件操作是稀有资源，必须用USING回收
                using (StreamWriter mywritter = new StreamWriter(FileName, true, Encoding.UTF8))
                {
                    //Print log
                    mywritter.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "]" + strMsg + ".");
                    //Close the stream writer
                    mywritter.Close();
                }

            }
            catch (Exception err)
            {
                // Failures inside the try, such as a file held open elsewhere, are written to the
                // console and not passed on to the caller.
                Console.WriteLine(err.Message);
            }
            finally
            {
                // Releasing the lock in finally means a failed write cannot leave it held and
                // block later Print calls.
                LogWriteLock.ExitWriteLock();
            }
        }
        #endregion

        #region 调试日志[可选是否打印]

        /// <summary>
        /// 写调试日志
        /// </summary>
        /// <param name="strMsg"></param>
        public void DebugPrint(string strMsg)
        {
            // IsPrintDebugLog is a per-instance field. Turning it off on LogConstant.logger
            // silences debug output for every caller of that shared instance, and this method then
            // returns without taking the lock or touching the disk.
            if (IsPrintDebugLog)
            {
                DebugLogWriteLock.EnterWriteLock();
                try
                {
                    string path = StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd");


                    //默认使用UTF-8 编码格式进行文件输出，不然会出现乱码
                    //文件操作是稀有资源，必须用USING回收
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    using (StreamWriter mywritter = new StreamWriter(FileNameDebugLog, true, Encoding.UTF8))
                    {
                        //Print log
                        mywritter.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "]" + strMsg + ".");
                        //Close the stream writer
                        mywritter.Close();
                    }

                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }
                finally
                {
                    DebugLogWriteLock.ExitWriteLock();
                }
            }
        }
        #endregion

        #region 运行警告日志[总是打印]
        /// <summary>
        /// 写报警日志
        /// </summary>
        /// <param name="strMsg"></param>
        public void AlarmPrint(string strMsg)
        {
            // Follows the same steps as Print, but guarded by its own lock and writing to the
            // day's AlarmLog file.
            AlarmLogWriteLock.EnterWriteLock();
            try
            {
                string path = StrStartupPath + "/Logs/" + DateTime.Now.ToString("yyyyMMdd");


                //默认使用UTF-8 编码格式进行文件输出，不然会出现乱码
                //文件操作是稀有资源，必须用USING回收
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                using (StreamWriter mywritter = new StreamWriter(FileNameAlarmLog, true, Encoding.UTF8))
                {
                    //Print log
                    mywritter.WriteLine("[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + "]" + strMsg + ".");
                    //Close the stream writer
                    mywritter.Close();
                }

            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
            finally
            {
                AlarmLogWriteLock.ExitWriteLock();
            }

        }
        #endregion

        #region FILE排序
        /// <summary>
        /// FileInfo-按文件名称升序
        /// </summary>
        /// <param name="arrFi"></param>
        public void SortAsFileNameXY(ref FileInfo[] arrFi)
        {
            // Sorts the caller's array in place. Names compare with string.CompareTo, which is
            // culture-sensitive, so "a.log" sorts before "B.log" even though ordinal order would
            // put "B" first.
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.Name.CompareTo(y.Name); });//按名称升序
        }
        /// <summary>
        /// FileInfo-按文件名称降序
        /// </summary>
        /// <param name="arrFi"></param>
        public void SortAsFileNameYX(ref FileInfo[] arrFi)
        {
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return y.Name.CompareTo(x.Name); });//按名称降序
        }
        /// <summary>
        /// FileInfo-创建时间升序
        /// </summary>
        /// <param name="arrFi"></param>
        public void SortAsFileCreationTimeXY(ref FileInfo[] arrFi)
        {
            // CreationTime is local time. Array.Sort is not stable, so files with equal times may
            // come out in any order.
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });//按创建时间升序
        }
        /// <summary>
        /// FileInfo-创建时间降序
        /// </summary>
        /// <param name="arrFi"></param>
        public void SortAsFileCreationTimeYX(ref FileInfo[] arrFi)
        {
            Array.Sort(arrFi, delegate (FileInfo x, FileInfo y) { return y.CreationTime.CompareTo(x.CreationTime); });//按创建时间降序
        }
        #endregion

        #region FOLDER排序

        /// <summary>
        /// DirectoryInfo-按文件夹名称升序
        /// </summary>
        /// <param name="dirs"></param>
        public void SortAsFolderNameXY(ref DirectoryInfo[] dirs)
        {
            // Applies the same culture-sensitive name comparison as the file sorts, here to folder
            // names.
            Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.Name.CompareTo(y.Name); });//按名称升序
        }
        /// <summary>
        /// DirectoryInfo-按文件夹名称降序
        /// </summary>
        /// <param name="dirs"></param>
        public void SortAsFolderNameYX(ref DirectoryInfo[] dirs)
        {
            Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return y.Name.CompareTo(x.Name); });//按名称降序
        }
        /// <summary>
        /// DirectoryInfo-按文件夹创建时间升序
        /// </summary>
        /// <param name="dirs"></param>
        public void SortAsFolderCreationTimeXY(ref DirectoryInfo[] dirs)
        {
            Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return x.CreationTime.CompareTo(y.CreationTime); });//按创建时间升序
        }
        /// <summary>
        /// DirectoryInfo-按文件夹创建时间降序
        /// </summary>
        /// <param name="dirs"></param>
        public void SortAsFolderCreationTimeYX(ref DirectoryInfo[] dirs)
        {
            Array.Sort(dirs, delegate (DirectoryInfo x, DirectoryInfo y) { return y.CreationTime.CompareTo(x.CreationTime); });//按创建时间降序
        }
        #endregion

        #region 单例构造

        /// <summary>
        /// Public, so extra instances can be created. They still share the static locks and write
        /// to the same dated files as the shared instance.
        /// </summary>
        public LogHelper()
        {

        }
        private static readonly LogHelper Instance = new LogHelper();
        #endregion

        #region 读写线程锁

        /// <summary>
        /// Keeps one lock per log kind. Being static, they guard the files across all instances in
        /// this process.
        /// </summary>
        private static ReaderWriterLockSlim LogWriteLock = new ReaderWriterLockSlim(); //线程锁
        private static ReaderWriterLockSlim DebugLogWriteLock = new ReaderWriterLockSlim(); //线程锁
        private static ReaderWriterLockSlim AlarmLogWriteLock = new ReaderWriterLockSlim(); //线程锁
        #endregion
    }
}
