/*
 * Turns a data set into PDF. It builds the base class's one-sheet workbook, sets that sheet's
 * print orientation, saves it in a fresh temp folder and has LibreOffice convert it there without
 * a window. The PDF is copied into the caller's stream, which is then rewound. The temp folder is
 * removed whether the conversion succeeds or throws.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;

using OfficeOpenXml;

namespace Viversa.Export
{
    /// <summary>Writes a data set as the workbook of <see cref="ExcelFileHandler"/>, turned into PDF by LibreOffice (soffice).</summary>
    public class ExcelPdfFileHandler : ExcelFileHandler
    {
        public ExcelPdfFileHandler(Stream dataStream) : base(dataStream)
        {
            // Replaces the Export.xlsx that the base constructor set.
            FileName = "Export.pdf";
        }

        /// <summary>
        /// False, the default, prints portrait.
        /// </summary>
        public bool PrintLandscape { get; set; }

        /// <summary>Writes the PDF into the stream and rewinds it.</summary>
        public override void LoadData(DataSet data, Stream stream)
        {
            // A new Guid for each call, so exports running at the same time don't share files; "N"
            // gives 32 hex digits without dashes.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string workbook = Path.Combine(folder, "Export.xlsx");
                using (ExcelPackage package = CreatePackage(data))
                {
                    package.Workbook.Worksheets.First().PrinterSettings.Orientation = PrintLandscape ? eOrientation.Landscape : eOrientation.Portrait;
                    package.SaveAs(new FileInfo(workbook));
                }

                // A profile folder of its own, so that two conversions at once don't collide.
                ProcessStartInfo start = new ProcessStartInfo("soffice", string.Format(
                    "-env:UserInstallation={0} --headless --convert-to pdf --outdir \"{1}\" \"{2}\"",
                    new Uri(Path.Combine(folder, "profile")).AbsoluteUri, folder, workbook))
                {
                    // Redirecting the output streams requires UseShellExecute to be false.
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                string output;
                using (Process process = Process.Start(start))
                {
                    // Kept only to explain a failure below.
                    output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }

                // soffice names its output after the input, so this is Export.pdf in the same
                // folder.
                string pdf = Path.ChangeExtension(workbook, ".pdf");
                // The exit code isn't read; whether the file exists decides success.
                if (!File.Exists(pdf))
                    throw new InvalidOperationException("LibreOffice made no PDF: " + output);
                using (Stream pdfStream = File.OpenRead(pdf))
                {
                    pdfStream.CopyTo(stream);
                }
                // Rewound so that the caller reads the PDF from its start.
                stream.Position = 0;
            }
            finally
            {
                // Recursive, so the workbook, the PDF and the profile folder all go.
                Directory.Delete(folder, true);
            }
        }
    }
}
