/*
 * Reads a comma-separated file into a DataTable and writes a DataTable back out in the same
 * layout, header line first. Reading splits each line on every comma, with no handling of quotes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;

namespace RalvaVio.Automation.Library.HxDriverLib.Files
{
    public class CsvHelper
    {
        /// <summary>
        /// Skips lines before firstRow and takes the first non-blank line as the column layout. It
        /// then adds one row for each later non-blank line, keeping only the fields from index
        /// firstColumn on.
        /// </summary>
        public static System.Data.DataTable ReadFile(string fullFileName, int firstRow=0, int firstColumn = 0, bool haveTitleRow = true)
        {
            DataTable dt = new DataTable();

            using FileStream fs = new FileStream(fullFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            using StreamReader sr = new StreamReader(fs, Encoding.Default);
            string strLine = "";
            
            string[] records;
            int columnCount = 0;
            bool firstColumnCheck = false;
            int rowCount = 1;
            
            if (firstRow > 0)
            {
                for (int i = 1; i < firstRow; i++)
                    sr.ReadLine();

            }

            


            while ((strLine = sr.ReadLine()) != null)
            {
                strLine = strLine.Trim();
                LogConstant.logger.Print("Read from csv text file:" +  strLine);
                // Lines are trimmed first, so lines holding only whitespace are skipped as well as
                // empty ones.
                if (strLine.Equals(""))
                    continue;

                records = strLine.Split(new char[] { ',' });
                if (!firstColumnCheck)
                {
                    columnCount = records.Length;
                    for (int i = firstColumn; i < columnCount; i++)
                    {
                        // Without a title row, names use the field's original index, so
                        // firstColumn 2 yields COL2, COL3 and so on.
                        DataColumn column = new DataColumn(haveTitleRow ? records[i] : "COL" + i.ToString());
                        dt.Columns.Add(column);
                    }
                    firstColumnCheck = true;
                    // A title line only defines the columns; without a title, the first line also
                    // becomes the first data row.
                    if (haveTitleRow == true)
                        continue;
                }

                DataRow dataRow = dt.NewRow();
                // Field i goes into column i - firstColumn. A line with fewer fields than the
                // first line throws IndexOutOfRangeException, and extra fields are ignored.
                for (int i = firstColumn; i < columnCount; i++)
                {
                    dataRow[i - firstColumn] = records[i];
                }
                dt.Rows.Add(dataRow);
                rowCount++;
            }

            sr.Close();
            fs.Close();

            return dt;
        }

        /// <summary>
        /// Produces the same layout as CsvFile.Append(DataTable) and overwrites any existing file.
        /// </summary>
        public static void SaveFile(DataTable dt, string fullFileName)
        {
            FileStream fs = new FileStream(fullFileName, FileMode.Create, FileAccess.Write);
            StreamWriter sw = new StreamWriter(fs, Encoding.Default);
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

            sw.Close();
            fs.Close();
        }

    }
}
