/*
 * Exports a sample participant list twice for the mandator named on the command line. It sets the
 * configuration folder and loads the mandator. It builds a two-row table and takes the file
 * handler that the export helper picks for the mandator's format, copying that handler's stream
 * into the output folder. Then it makes a CSV export of the same table and moves that temp file
 * into the output folder as participants.csv.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

using Export.ParticipantList;

using Viversa;
using Viversa.BizObjects;
using Viversa.Export;

namespace ExportExample
{
    /// <summary>
    /// Stands in for the web pages that call the participant list export:
    /// ExportExample.exe mandatorConfigFolder mandatorName outputFolder
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Needs three arguments. This must be set before Mandator.Load, which looks for the
            // mandator's folder under this path.
            ConfigAccessor.ConfigurationBasePath = args[0];
            // Null where the mandator's folder is missing or holds no XML file.
            Mandator mandator = Mandator.Load(args[1]);
            if (mandator == null)
            {
                Console.WriteLine("Mandator " + args[1] + " not found.");
                return;
            }
            // Does nothing where the folder already exists.
            Directory.CreateDirectory(args[2]);

            DataTable participants = new DataTable();
            participants.Columns.Add("Name");
            participants.Columns.Add("Email");
            participants.Rows.Add("Ann Smith", "ann@example.org");
            participants.Rows.Add("Bob Jones", "bob@example.org");
            const string headline = "Fire safety training, 14 December 2026";
            const string footer = "Signed by the trainer: ____________";

            IUploadableFileHandler file = ParticipantListExportHelper.GetExporterForMandator(
                mandator, headline, "Trainer: Jane Doe\nRoom: 2.14", footer, "participants", participants);
            // The name comes from the handler, so its extension follows the chosen format.
            string filePath = Path.Combine(args[2], file.FileName);
            using (Stream output = File.Create(filePath))
            {
                // LoadData of both Excel handlers leaves the stream at position 0, so the copy
                // starts at its first byte.
                file.DataStream.CopyTo(output);
            }
            Console.WriteLine("Written: " + filePath);

            // The CSV export splits its subheadline at the two characters \n.
            HttpContext context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // The verbatim string passes backslash and n as two characters, not the line break
            // given to GetExporterForMandator.
            Exporter csvExporter = ParticipantListExportHelper.HandleCSVExport(null, context, new Page(), new AppUser(), "participants",
                headline, new StringBuilder(@"Trainer: Jane Doe\nRoom: 2.14"), footer, "Participants", participants);
            string csvPath = Path.Combine(args[2], "participants.csv");
            // File.Move throws where the target exists, so an earlier run's file goes first;
            // Delete is quiet where there is none.
            File.Delete(csvPath);
            // The exporter's file has a unique name in the temp folder; moving it gives it a fixed
            // one.
            File.Move(csvExporter.FilePath, csvPath);
            Console.WriteLine("Written: " + csvPath);
        }
    }
}
