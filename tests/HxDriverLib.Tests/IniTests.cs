/*
 * Checks IniHelper's generic read and write. A written value must come back as the same type. A
 * missing, unparsable or unnamed entry must give the caller's default. An invalid write must
 * return false and leave no file behind. Each instance gets a fresh path that does not exist until
 * the first successful write.
 */
using System.IO;
using RalvaVio.Automation.Library.HxDriverLib;
using Xunit;

namespace HxDriverLib.Tests
{
    public class IniTests
    {
        private readonly string file = Path.Combine(Directory.CreateTempSubdirectory("hxdriverlib").FullName, "settings.ini");

        [Fact]
        public void WritesAndReadsTypedValues()
        {
            Assert.True(IniHelper.IniWriteValue(file, "Port", "Baud", 9600));
            Assert.True(IniHelper.IniWriteValue(file, "Axis", "Speed", 12.5));
            Assert.True(IniHelper.IniWriteValue(file, "Port", "Enabled", true));
            Assert.True(IniHelper.IniWriteValue(file, "Axis", "Name", "X axis"));

            Assert.Equal(9600, IniHelper.IniGetValue(file, "Port", "Baud", 0));
            Assert.Equal(12.5, IniHelper.IniGetValue(file, "Axis", "Speed", 0.0));
            // The section and the key match regardless of case, and the spaces around the key are
            // ignored.
            Assert.True(IniHelper.IniGetValue(file, "port", " enabled ", false));
            Assert.Equal("X axis", IniHelper.IniGetValue<string>(file, "Axis", "Name"));

            Assert.True(IniHelper.IniWriteValue(file, "Port", "Baud", 115200));
            Assert.Equal(115200, IniHelper.IniGetValue(file, "Port", "Baud", 0));
            // Rewriting Baud replaced its line in place instead of appending a new one. Sections
            // keep the order of their first write, and values are stored as their ToString text
            // ("True", "12.5").
            Assert.Equal(new[] { "[Port]", "Baud=115200", "Enabled=True", "[Axis]", "Speed=12.5", "Name=X axis" }, File.ReadAllLines(file));
        }

        [Fact]
        public void MissingOrUnparsableValuesGiveTheDefault()
        {
            Assert.Equal(5, IniHelper.IniGetValue(file, "Port", "Baud", 5));
            IniHelper.IniWriteValue(file, "Port", "Baud", "fast");
            // Text that does not parse as the requested type gives the default instead of an
            // exception.
            Assert.Equal(5, IniHelper.IniGetValue(file, "Port", "Baud", 5));
            Assert.Equal(7, IniHelper.IniGetValue(file, "Port", "Parity", 7));
            Assert.Equal(8, IniHelper.IniGetValue(file, "Other", "Baud", 8));
        }

        [Fact]
        public void EmptySectionOrKeyGivesTheDefaultAndWritesNothing()
        {
            Assert.Equal(3, IniHelper.IniGetValue(file, "", "Baud", 3));
            Assert.Equal(3, IniHelper.IniGetValue(file, "Port", null, 3));
            Assert.False(IniHelper.IniWriteValue(file, "", "Baud", 1));
            Assert.False(IniHelper.IniWriteValue(file, "Port", "", 1));
            // The rejected calls never created the file.
            Assert.False(File.Exists(file));
        }
    }
}
