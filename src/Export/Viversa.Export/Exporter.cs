using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

using Viversa.BizObjects;

namespace Viversa.Export
{
    /// <summary>Writes a CSV file for a page's user to take.</summary>
    public class Exporter
    {
        public Exporter(HttpContext context, Page page, AppUser appUser)
        {
        }

        /// <summary>The path of the file that <see cref="CreateUniqueFile"/> started.</summary>
        public string FilePath { get; private set; }

        /// <summary>Starts a new, empty file in the temp folder, named after name with a unique part and the extension.</summary>
        public void CreateUniqueFile(string name, string extension)
        {
            FilePath = Path.Combine(Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(FilePath, string.Empty);
        }

        public void WriteLine(string text)
        {
            File.AppendAllText(FilePath, text + Environment.NewLine);
        }

        /// <summary>Appends the table as CSV: a header row of column names, then the rows from index firstRow on.</summary>
        public void WriteDataTable(DataTable table, int firstRow)
        {
            WriteLine(string.Join(",", table.Columns.Cast<DataColumn>().Select(c => Quote(c.ColumnName))));
            foreach (DataRow row in table.Rows.Cast<DataRow>().Skip(firstRow))
            {
                WriteLine(string.Join(",", row.ItemArray.Select(value => Quote(Convert.ToString(value)))));
            }
        }

        private static string Quote(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
