/*
 * Checks the participant list export through its helper: the Excel sheet's rows and page footer,
 * the rule for the file extension, that the PDF is landscape, the CSV file's lines, and which
 * handler a mandator's format yields. Every test uses the same two-row table, whose second name
 * holds a comma.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;

using Export.ParticipantList;

using OfficeOpenXml;

using Viversa;
using Viversa.BizObjects;
using Viversa.Export;

using Xunit;

namespace Tests
{
    public class ExportTests
    {
        [Fact]
        public void ExcelExportHoldsHeadlineSubheadlineLinesAndParticipantsWithTheFooterAsPageFooter()
        {
            // The CR LF in the subheadline and the & in the footer are what the asserts below
            // check.
            ExcelFileHandler handler = ParticipantListExportHelper.HandleExcelExport("Headline", "Line 1\r\nLine 2", "Footer 1\nR&D", "list", Participants());

            using (ExcelPackage package = new ExcelPackage(handler.DataStream))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets.First();
                // Each used row becomes "A|B", so an empty row reads "|".
                string[] rows = Enumerable.Range(1, sheet.Dimension.End.Row).Select(r => sheet.Cells[r, 1].Text + "|" + sheet.Cells[r, 2].Text).ToArray();
                Assert.Equal(new[] { "Headline|", "Line 1|", "Line 2|", "|", "Name|Email", "Ann Smith|ann@example.org", "Bob, Jr.|bob@example.org" }, rows);
                Assert.False(sheet.Cells[1, 1].Style.Font.Bold);
                // Row 5 is the participant table's header row; the headline in row 1 stays plain.
                Assert.True(sheet.Cells[5, 1].Style.Font.Bold);
                // R&D comes back as R&&D, the doubled form a page footer needs.
                Assert.Equal("Footer 1\nR&&D", sheet.HeaderFooter.OddFooter.CenteredText);
            }
        }

        [Theory]
        [InlineData("list", "list.xlsx")]
        [InlineData("list.dat", "list.dat")]
        public void ExcelExportAddsTheExtensionOnlyToANameWithoutOne(string exportFileName, string expected)
        {
            Assert.Equal(expected, ParticipantListExportHelper.HandleExcelExport("Headline", "", "", exportFileName, Participants()).FileName);
        }

        [Fact]
        public void ExcelPdfExportIsALandscapePdf()
        {
            ExcelPdfFileHandler handler = ParticipantListExportHelper.HandleExcelPdfExport("Headline", "Line 1", "Footer", "list", Participants());

            // ISO-8859-1 maps each byte to one char, so binary parts don't break the text search;
            // the cast needs a MemoryStream.
            string pdf = Encoding.GetEncoding("ISO-8859-1").GetString(((MemoryStream)handler.DataStream).ToArray());
            Match mediaBox = Regex.Match(pdf, @"/MediaBox\s*\[\s*0 0 ([\d.]+) ([\d.]+)");
            Assert.StartsWith("%PDF", pdf);
            // Landscape means wider than high, as with an A4 MediaBox of 842 by 595 points.
            Assert.True(double.Parse(mediaBox.Groups[1].Value, CultureInfo.InvariantCulture) > double.Parse(mediaBox.Groups[2].Value, CultureInfo.InvariantCulture));
            Assert.Equal("list.pdf", handler.FileName);
        }

        [Fact]
        public void CsvExportWritesHeadlineSubheadlineLinesListNameTableAndFooter()
        {
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));

            Exporter exporter = ParticipantListExportHelper.HandleCSVExport(null, context, new Page(), new AppUser(), "list",
                "Headline", new StringBuilder(@"Line 1\nLine 2"), "Footer", "Participants", Participants());

            string[] lines = File.ReadAllLines(exporter.FilePath);
            // Deleted before asserting, so a failing test leaves no temp file.
            File.Delete(exporter.FilePath);
            // "Bob, Jr." is quoted because of its comma; the final empty entry is a blank line
            // after the footer.
            Assert.Equal(new[] { "Headline", "", "Line 1", "Line 2", "", "Participants", "", "Name,Email",
                                 "Ann Smith,ann@example.org", "\"Bob, Jr.\",bob@example.org", "", "Footer", "" }, lines);
        }

        /// <summary>
        /// CSV is expected to throw NotImplementedException; a file without the element leaves the
        /// enum at EXCEL.
        /// </summary>
        [Theory]
        [InlineData("<ParticipantListExportFormat>EXCEL</ParticipantListExportFormat>", typeof(ExcelFileHandler))]
        [InlineData("<ParticipantListExportFormat>EXCEL_PDF</ParticipantListExportFormat>", typeof(ExcelPdfFileHandler))]
        [InlineData("<ParticipantListExportFormat>CSV</ParticipantListExportFormat>", typeof(NotImplementedException))]
        [InlineData("", typeof(ExcelFileHandler))]
        public void GetExporterForMandatorFollowsTheMandatorsExportFormat(string format, Type expected)
        {
            // Static state: a unique folder for each case, still set after the test.
            ConfigAccessor.ConfigurationBasePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(ConfigAccessor.ConfigurationBasePath, "Demo"));
            File.WriteAllText(Path.Combine(ConfigAccessor.ConfigurationBasePath, "Demo", "Mandator.xml"),
                "<Mandator><ViversaSettings><Features><Trainings><MailSettings>" + format + "</MailSettings></Trainings></Features></ViversaSettings></Mandator>");

            IUploadableFileHandler handler = null;
            // Record.Exception returns what the call throws, or null, rather than failing the
            // test.
            Exception error = Record.Exception(() => handler = ParticipantListExportHelper.GetExporterForMandator(
                Mandator.Load("Demo"), "Headline", "", "", "list", Participants()));

            // Removed before the assert, which would skip this step if it failed.
            Directory.Delete(ConfigAccessor.ConfigurationBasePath, true);
            // IsType wants the exact type, so the exception is checked where one was thrown, else
            // the handler.
            Assert.IsType(expected, (object)error ?? handler);
        }

        private static DataTable Participants()
        {
            DataTable participants = new DataTable();
            participants.Columns.Add("Name");
            participants.Columns.Add("Email");
            participants.Rows.Add("Ann Smith", "ann@example.org");
            participants.Rows.Add("Bob, Jr.", "bob@example.org");
            return participants;
        }
    }
}
