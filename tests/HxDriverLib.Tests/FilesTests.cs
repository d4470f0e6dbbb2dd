/*
 * Exercises the library's file helpers on files in a temporary folder: CsvFile builds text through
 * appends and writes it on Save, CsvHelper writes a DataTable and reads CSV back with options for
 * the first row, first column and title row, and JsonHelper reads a JSON object file. Each test
 * only checks what it just wrote.
 */
using System;
using System.Data;
using System.IO;
using RalvaVio.Automation.Library.HxDriverLib.Files;
using Xunit;

namespace HxDriverLib.Tests
{
    public class FilesTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temporary folder.
        /// Nothing here deletes it afterwards.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("hxdriverlib").FullName;

        private static DataTable Table()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name");
            dt.Columns.Add("Value");
            dt.Rows.Add("a", "1");
            dt.Rows.Add("b", "2");
            return dt;
        }

        [Fact]
        public void CsvFileWritesTableLinesAndValues()
        {
            string path = Path.Combine(dir, "out.csv");
            CsvFile csv = new CsvFile(path);
            csv.Append(Table());
            csv.Append("plain line");
            csv.Append("x", "y", "z");
            csv.AppendLine();
            csv.Save();

            // The table gives a header line and then one comma-joined line per row, and Append
            // with several values joins them with commas. The final empty string shows that
            // AppendLine added a blank line after "x,y,z".
            Assert.Equal(new[] { "Name,Value", "a,1", "b,2", "plain line", "x,y,z", "" }, File.ReadAllLines(path));
        }

        [Fact]
        public void CsvHelperSavesAndReadsBackATable()
        {
            string path = Path.Combine(dir, "table.csv");
            CsvHelper.SaveFile(Table(), path);

            DataTable dt = CsvHelper.ReadFile(path);

            Assert.Equal("Name", dt.Columns[0].ColumnName);
            Assert.Equal("Value", dt.Columns[1].ColumnName);
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("b", dt.Rows[1]["Name"]);
            Assert.Equal("2", dt.Rows[1]["Value"]);
        }

        [Fact]
        public void CsvHelperStartsAtFirstRowAndColumnNamesColumnsWithoutTitleAndSkipsBlankLines()
        {
            string path = Path.Combine(dir, "raw.csv");
            File.WriteAllLines(path, new[] { "skipped,header,line", "0,1,2", "", "   ", "3,4,5" });

            // The expected values show the trace. firstRow 2 starts at the second line ("0,1,2"),
            // so it counts from 1. firstColumn 1 drops the leading "0" and "3", so it counts from
            // 0. The empty and whitespace-only lines give no rows. Without a title row, the two
            // remaining columns are named COL1 and COL2.
            DataTable dt = CsvHelper.ReadFile(path, firstRow: 2, firstColumn: 1, haveTitleRow: false);

            Assert.Equal(new[] { "COL1", "COL2" }, new[] { dt.Columns[0].ColumnName, dt.Columns[1].ColumnName });
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(new object[] { "1", "2" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { "4", "5" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void JsonHelperReadsAnObjectFile()
        {
            string path = Path.Combine(dir, "settings.json");
            File.WriteAllText(path, "{\"port\": \"COM3\", \"baud\": 9600, \"axes\": [1, 2]}");

            var json = JsonHelper.ReadFile(path);

            Assert.Equal("COM3", (string)json["port"]);
            Assert.Equal(9600, (int)json["baud"]);
            // Values come back as Newtonsoft JTokens, so the array needs a JArray cast before its
            // Count can be read.
            Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)json["axes"]).Count);
        }
    }
}
