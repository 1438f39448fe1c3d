using System.Data;
using System.IO;
using System.Linq;

using OfficeOpenXml;

using Viversa.BizObjects.BOReports;

namespace Viversa.Export
{
    /// <summary>Writes a data set as an .xlsx workbook (EPPlus).</summary>
    public class ExcelFileHandler : IUploadableFileHandler
    {
        public ExcelFileHandler(Stream dataStream)
        {
            DataStream = dataStream;
            FileName = "Export.xlsx";
        }

        public string FileName { get; set; }

        public Stream DataStream { get; private set; }

        public ResultFormat ResultFormat { get; set; }

        /// <summary>Writes the workbook into the stream and rewinds it.</summary>
        public virtual void LoadData(DataSet data, Stream stream)
        {
            using (ExcelPackage package = CreatePackage(data))
            {
                package.SaveAs(stream);
            }
            stream.Position = 0;
        }

        /// <summary>
        /// One sheet with the tables in order, an empty row after each. The table named "FooterTable"
        /// becomes the printed page footer instead. A table whose ExtendedProperties "IncludeHeaders" is
        /// false gets no header row; "NiceFormat" true makes the header row bold and fits the columns.
        /// </summary>
        protected ExcelPackage CreatePackage(DataSet data)
        {
            ExcelPackage package = new ExcelPackage();
            ExcelWorksheet sheet = package.Workbook.Worksheets.Add("Export");
            int row = 1;
            foreach (DataTable table in data.Tables)
            {
                if (table.TableName == "FooterTable")
                {
                    // A single & starts a code in a page footer, so it is doubled.
                    sheet.HeaderFooter.OddFooter.CenteredText = string.Join("\n", table.Rows.Cast<DataRow>().Select(r => r[0])).Replace("&", "&&");
                    continue;
                }
                bool includeHeaders = !Equals(table.ExtendedProperties["IncludeHeaders"], false);
                sheet.Cells[row, 1].LoadFromDataTable(table, includeHeaders);
                int lastRow = row + table.Rows.Count - (includeHeaders ? 0 : 1);
                if (Equals(table.ExtendedProperties["NiceFormat"], true))
                {
                    sheet.Cells[row, 1, row, table.Columns.Count].Style.Font.Bold = includeHeaders;
                    sheet.Cells[row, 1, lastRow, table.Columns.Count].AutoFitColumns();
                }
                row = lastRow + 2;
            }
            return package;
        }
    }
}
