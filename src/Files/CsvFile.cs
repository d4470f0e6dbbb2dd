/*
 * Writes comma-separated text lines to one file that stays open from construction until Save. The
 * constructor creates the file. Every Append overload writes through the same StreamWriter. Save
 * closes the writer and then the stream, so it must be the last call; a write after it fails on
 * the closed writer.
 */
using System.Data;
using System.IO;
using System.Text;

namespace RalvaVio.Automation.Library.HxDriverLib.Files
{
    public class CsvFile
    {
        FileStream fs;
        StreamWriter sw;

        /// <summary>
        /// FileMode.Create replaces any existing file at the path, and text is encoded with
        /// Encoding.Default.
        /// </summary>
        public CsvFile(string fullFileName)
        {
            fs = new FileStream(fullFileName, FileMode.Create, FileAccess.Write);
            sw = new StreamWriter(fs, Encoding.Default);
        }

        /// <summary>
        /// Writes the column names as a header line, then one line per row, joining each row's
        /// ToString values with commas and no quoting.
        /// </summary>
        public void Append(DataTable dt)
        {
            string data = "";

            for (int i = 0; i < dt.Columns.Count; i++)
            {
                data += dt.Columns[i].ColumnName.ToString();

                if (i < (dt.Columns.Count - 1))
                {
                    data += ",";
                }
            }
            sw.WriteLine(data);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                data = "";
                for (int j = 0; j < dt.Columns.Count; j++)
                {
                    data += dt.Rows[i][j].ToString();

                    if (j < dt.Columns.Count - 1)
                    {
                        data += ",";
                    }
                }
                sw.WriteLine(data);
            }
        }

        public void Append(string line)
        {
            sw.WriteLine(line);
        }

        public void Append(params string[] value)
        {
            string data = "";
            for (int i = 0; i < value.Length; i++)
            {
                data += value[i];

                if (i < (value.Length - 1))
                {
                    data += ",";
                }
            }
            sw.WriteLine(data);
        }

        public void AppendLine()
        {
            sw.WriteLine();
        }

        public void Save()
        {
            sw.Close();
            fs.Close();
        }
    }
}
