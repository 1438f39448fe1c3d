using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;

using Viversa.BizObjects;
using Viversa.BizObjects.BOReports;
using Viversa.Core.Enums;
using Viversa.Export;

namespace Export.ParticipantList
{
    /// <summary>Export helper for the trainings participant list export.</summary>
    public class ParticipantListExportHelper
    {
        #region PUBLIC METHODS

        /// <summary>Factory method to retrieve the export type hanlder based on a the mandatory settings.</summary>
        /// <param name="mandator">The calling mandator.</param>
        /// <param name="headline">The export headline.</param>
        /// <param name="subHeadline">The export subheadline.</param>
        /// <param name="footer">The export footer.</param>
        /// <param name="exportFileName">The name of the export file.</param>
        /// <param name="participants">The users data table.</param>
        /// <returns>An instance of the file exporter.</returns>
        public static IUploadableFileHandler GetExporterForMandator(Mandator mandator, string headline, string subHeadline, string footer, string exportFileName, DataTable participants)
        {
            // Only EXCEL and EXCEL_PDF are supported; any other configured format, CSV included,
            // throws, because CSV goes through HandleCSVExport with a web context instead.
            ExportFormat exportFormat = mandator.ViversaSettings.Features.Trainings.MailSettings.GetParticipantListExportFormat();
            switch (exportFormat)
            {
                case ExportFormat.EXCEL:
                    return HandleExcelExport(headline, subHeadline, footer, exportFileName, participants);
                case ExportFormat.EXCEL_PDF:
                    return HandleExcelPdfExport(headline, subHeadline, footer, exportFileName, participants);
                default: throw new NotImplementedException(string.Format("The export format '{0}' is not yet supported for participant list export.", exportFormat));
            }
        }
        
        /// <summary>Creates the input object and hands over the n excel print export.</summary>
        /// <param name="headline">The export headline.</param>
        /// <param name="subHeadline">The export subheadline.</param>
        /// <param name="footer">The export footer.</param>
        /// <param name="exportFileName">The export file name.</param>
        /// <param name="participants">The export data table.</param>
        /// <returns>The filehandler instance.</returns>
        public static ExcelFileHandler HandleExcelExport(string headline, string subHeadline, string footer, string exportFileName, DataTable participants)
        {
            DataSet exportDataSet = GetDataSetToExport(headline, subHeadline, footer, participants);

            ExcelFileHandler excelExporter = new ExcelFileHandler(new MemoryStream()) { ResultFormat = ResultFormat.TableResult };
            // When the name has no extension, the one from the handler's default FileName is
            // appended, e.g. "list" becomes "list" plus that extension. An existing extension is
            // kept as given, even if it does not match the format.
            if (string.IsNullOrEmpty(Path.GetExtension(exportFileName)))
            {
                exportFileName += Path.GetExtension(excelExporter.FileName);
            }
            excelExporter.FileName = exportFileName;
            // The data is written into the handler's own memory stream; the caller reads or
            // uploads it from the returned handler.
            excelExporter.LoadData(exportDataSet, excelExporter.DataStream);

            return excelExporter;
        }

        /// <summary>Creates the input object and hands over the n excel print export.</summary>
        /// <param name="headline">The export headline.</param>
        /// <param name="subHeadline">The export subheadline.</param>
        /// <param name="footer">The export footer.</param>
        /// <param name="exportFileName">The export file name.</param>
        /// <param name="participants">The export data table.</param>
        /// <param name="printLandscape">Whether to use landscape format (default: true).</param>
        /// <returns>The filehandler instance.</returns>
        public static ExcelPdfFileHandler HandleExcelPdfExport(string headline, string subHeadline, string footer, string exportFileName, DataTable participants, bool printLandscape = true)
        {
            // Same flow as HandleExcelExport; landscape is the default page orientation.
            DataSet exportDataSet = GetDataSetToExport(headline, subHeadline, footer, participants);

            ExcelPdfFileHandler excelExporter = new ExcelPdfFileHandler(new MemoryStream()) { ResultFormat = ResultFormat.TableResult, PrintLandscape = printLandscape };
            if (string.IsNullOrEmpty(Path.GetExtension(exportFileName)))
            {
                exportFileName += Path.GetExtension(excelExporter.FileName);
            }
            excelExporter.FileName = exportFileName;
            excelExporter.LoadData(exportDataSet, excelExporter.DataStream);

            return excelExporter;
        }
        
        /// <summary>Handles the csv export data preparation for the passed <see cref="Viversa.Export.Exporter"/>-instance.</summary>
        /// <param name="csvExporter">The preinitialized exporter.</param>
        /// <param name="context">The request context.</param>
        /// <param name="page">The current callimg page.</param>
        /// <param name="appUser">The logged in user.</param>
        /// <param name="exportFileName">The export filename.</param>
        /// <param name="headline">The export headline.</param>
        /// <param name="subHeadline">The export subheadline.</param>
        /// <param name="pageFooter">The pagefooter.</param>
        /// <param name="listName">The list name.</param>
        /// <param name="dtUsers">The <see cref="DataTable"/> containing the export data.</param>
        /// <returns>The prepared <see cref="Viversa.Export.Exporter"/> instance.</returns>
        public static Exporter HandleCSVExport(
            Exporter csvExporter, 
            HttpContext context, 
            Page page, 
            AppUser appUser, 
            string exportFileName,
            string headline, 
            System.Text.StringBuilder subHeadline, 
            string pageFooter, 
            string listName,
            DataTable dtUsers)
        {
            // The passed-in exporter is replaced, never used; the caller must use the returned
            // instance.
            csvExporter = new Exporter(context, page, appUser);
            csvExporter.CreateUniqueFile(exportFileName, ".csv");
            csvExporter.WriteLine(headline);
            csvExporter.WriteLine("");
            // Splits on the two-character text backslash-n, not on a newline character, so real
            // line breaks stay inside a line.
            foreach (string line in subHeadline.ToString().Split(new string[] { @"\n" }, StringSplitOptions.None))
            {
                csvExporter.WriteLine(line);
            }
            csvExporter.WriteLine("");
            csvExporter.WriteLine(listName);
            csvExporter.WriteLine("");
            // The footer block, with its surrounding blank lines, is written only when a footer is
            // given.
            csvExporter.WriteDataTable(dtUsers, 0);
            if (!string.IsNullOrEmpty(pageFooter))
            {
                csvExporter.WriteLine("");
                csvExporter.WriteLine(pageFooter);
                csvExporter.WriteLine("");
            }
            return csvExporter;
        }

        #endregion PUBLIC METHODS

        #region HELPERS

        /// <summary>Creates an export-ready dataset from the participants users tbl.</summary>
        /// <param name="headline">The export headline.</param>
        /// <param name="subHeadline">The export subheadline.</param>
        /// <param name="footer">The export footer.</param>
        /// <param name="participants">The export data table.</param>
        /// <returns>An export-ready dataset.</returns>
        private static DataSet GetDataSetToExport(string headline, string subHeadline, string footer, DataTable participants)
        {
            DataSet exportDataSet = new DataSet();

            // Header rows are tagged so they are written as plain lines with no column headers and
            // no nice format.
            DataTable headerTable = new DataTable();
            headerTable.Columns.Add(new DataColumn("text", typeof(string)));
            SetNiceFormat(headerTable, false);
            SetIncludeHeaders(headerTable, false);
            DataRow headlineRow = headerTable.NewRow();
            headlineRow["text"] = headline;
            headerTable.Rows.Add(headlineRow);

            if (!string.IsNullOrEmpty(subHeadline))
            {
                foreach (string subHeadlineLine in SplitAndTrimLines(subHeadline))
                {
                    DataRow subHeadlineRow = headerTable.NewRow();
                    subHeadlineRow["text"] = subHeadlineLine;
                    headerTable.Rows.Add(subHeadlineRow);
                }
            }

            if (!string.IsNullOrEmpty(footer))
            {
                // Clone copies the column and the extended properties, so the footer gets the same
                // plain formatting. It is added to the set before the header table, so table order
                // is footer, header, participants.
                DataTable footerTable = headerTable.Clone();
                footerTable.TableName = "FooterTable";
                foreach (string footerLine in SplitAndTrimLines(footer))
                {
                    DataRow footerRow = footerTable.NewRow();
                    footerRow["text"] = footerLine;
                    footerTable.Rows.Add(footerRow);
                }
                exportDataSet.Tables.Add(footerTable);
            }
            exportDataSet.Tables.Add(headerTable);

            // This changes the caller's table: its NiceFormat flag is set, and it is detached from
            // any DataSet it belonged to.
            SetNiceFormat(participants, true);
            if (participants.DataSet != null)
            {
                // A DataTable can belong to only one DataSet; adding it while still attached to
                // another throws.
                participants.DataSet.Tables.Remove(participants);
            }
            exportDataSet.Tables.Add(participants);

            return exportDataSet;
        }

        /// <summary>Splits up the text lines and removes remaining linebreaks.</summary>
        /// <param name="textToSplit">The input string variable.</param>
        /// <returns>An enumeration containig the trimmed string parts.</returns>
        private static System.Collections.Generic.IEnumerable<string> SplitAndTrimLines(string textToSplit)
        {
            if (string.IsNullOrEmpty(textToSplit))
            {
                return Enumerable.Empty<string>();
            }
            // Handles both \n and \r\n endings. Empty lines are kept, so a trailing newline yields
            // a blank last row.
            return textToSplit.Split('\n').Select(s => s.TrimEnd('\r'));
        }

        /// <summary>Sets the niceformat setting of the passed<see cref="DataTable"/> instance.</summary>
        /// <param name="tableToReceiveSetting">The table to manipulate.</param>
        /// <param name="isNiceFormat">The setting to set.</param>
        private static void SetNiceFormat(DataTable tableToReceiveSetting, bool isNiceFormat)
        {
            // Overwrites an existing flag, so the method can be called again on the same table
            // without Add throwing on a duplicate key.
            if (tableToReceiveSetting.ExtendedProperties.ContainsKey("NiceFormat"))
            {
                tableToReceiveSetting.ExtendedProperties["NiceFormat"] = isNiceFormat;
            }
            else
            {
                tableToReceiveSetting.ExtendedProperties.Add("NiceFormat", isNiceFormat);
            }
        }

        /// <summary>Sets the includeheader setting of the passed<see cref="DataTable"/> instance.</summary>
        /// <param name="tableToReceiveSetting">The table to manipulate.</param>
        /// <param name="doIncludeHeaders">The setting to set.</param>
        private static void SetIncludeHeaders(DataTable tableToReceiveSetting, bool doIncludeHeaders)
        {
            if (tableToReceiveSetting.ExtendedProperties.ContainsKey("IncludeHeaders"))
            {
                tableToReceiveSetting.ExtendedProperties["IncludeHeaders"] = doIncludeHeaders;
            }
            else
            {
                tableToReceiveSetting.ExtendedProperties.Add("IncludeHeaders", doIncludeHeaders);
            }
        }

        #endregion HELPERS
    }
}
