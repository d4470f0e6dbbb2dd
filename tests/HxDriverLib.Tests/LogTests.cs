/*
 * Checks LogHelper through the shared LogConstant.logger. It covers the three log files under
 * StrStartupPath/Logs/yyyyMMdd, the debug switch, the caller line and file helpers, and the eight
 * sort methods for files and folders. The logger and its files are shared by every test and run,
 * so each test marks its text with a fresh GUID to find it among older lines.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using RalvaVio.Automation.Library.HxDriverLib;
using Xunit;

namespace HxDriverLib.Tests
{
    public class LogTests
    {
        /// <summary>
        /// CallerLineNumber fills in the line of the call site, which gives a line number to
        /// compare against.
        /// </summary>
        private static int Line([CallerLineNumber] int line = 0) => line;

        private static string Names(FileSystemInfo[] items) => string.Join(",", Array.ConvertAll(items, item => item.Name));

        [Fact]
        public void LoggerWritesInfoDebugAndAlarmLogs()
        {
            LogHelper logger = LogConstant.logger;
            string mark = Guid.NewGuid().ToString();

            logger.Print("info " + mark);
            logger.DebugPrint("debug " + mark);
            logger.AlarmPrint("alarm " + mark);

            // Each message is expected directly after a ']' and followed by a '.'.
            Assert.Contains("]info " + mark + ".", File.ReadAllText(logger.FileName));
            Assert.Contains("]debug " + mark + ".", File.ReadAllText(logger.FileNameDebugLog));
            Assert.Contains("]alarm " + mark + ".", File.ReadAllText(logger.FileNameAlarmLog));
            string day = Path.Combine(logger.StrStartupPath, "Logs", DateTime.Now.ToString("yyyyMMdd"));
            Assert.Equal(new[] { day, day, day }, new[] { Path.GetDirectoryName(logger.FileName), Path.GetDirectoryName(logger.FileNameDebugLog), Path.GetDirectoryName(logger.FileNameAlarmLog) });
            // Both calls sit on the same line, so GetCurLineNum is expected to report the line it
            // was called from.
            Assert.Equal(Line(), LogHelper.GetCurLineNum());
            Assert.EndsWith("LogTests.cs", LogHelper.GetCurSourceFileName());
        }

        [Fact]
        public void DebugLogIsNotWrittenWhenSwitchedOff()
        {
            LogHelper logger = LogConstant.logger;
            string mark = Guid.NewGuid().ToString();
            // The switch is restored in finally, because other tests share this logger and expect
            // debug output even if DebugPrint throws.
            logger.IsPrintDebugLog = false;
            try
            {
                logger.DebugPrint("debug " + mark);
            }
            finally
            {
                logger.IsPrintDebugLog = true;
            }

            // This also passes when no debug file exists yet for today.
            Assert.True(!File.Exists(logger.FileNameDebugLog) || !File.ReadAllText(logger.FileNameDebugLog).Contains(mark));
        }

        [Fact]
        public void SortsFilesAndFoldersByNameAndCreationTime()
        {
            DirectoryInfo dir = Directory.CreateTempSubdirectory("hxdriverlib");
            // Created in the order b, a, c, so name order and creation order differ.
            foreach (string name in new[] { "b", "a", "c" })
            {
                File.WriteAllText(Path.Combine(dir.FullName, name + ".txt"), name);
                dir.CreateSubdirectory(name + "_dir");
                // The 20 ms pause keeps creation times strictly in the order b, a, c.
                Thread.Sleep(20);
            }
            LogHelper logger = LogConstant.logger;
            FileInfo[] files = dir.GetFiles();
            DirectoryInfo[] dirs = dir.GetDirectories();

            logger.SortAsFileNameXY(ref files);
            Assert.Equal("a.txt,b.txt,c.txt", Names(files));
            logger.SortAsFileNameYX(ref files);
            Assert.Equal("c.txt,b.txt,a.txt", Names(files));
            logger.SortAsFileCreationTimeXY(ref files);
            // XY sorts ascending: the oldest file (b) comes first here, and the names run a to c
            // in the name sorts. YX reverses either order.
            Assert.Equal("b.txt,a.txt,c.txt", Names(files));
            logger.SortAsFileCreationTimeYX(ref files);
            Assert.Equal("c.txt,a.txt,b.txt", Names(files));

            logger.SortAsFolderNameXY(ref dirs);
            Assert.Equal("a_dir,b_dir,c_dir", Names(dirs));
            logger.SortAsFolderNameYX(ref dirs);
            Assert.Equal("c_dir,b_dir,a_dir", Names(dirs));
            logger.SortAsFolderCreationTimeXY(ref dirs);
            Assert.Equal("b_dir,a_dir,c_dir", Names(dirs));
            logger.SortAsFolderCreationTimeYX(ref dirs);
            Assert.Equal("c_dir,a_dir,b_dir", Names(dirs));
        }
    }
}
