namespace Viversa.Core.Enums
{
    /// <summary>The file formats of an export; EXCEL is the default.</summary>
    public enum ExportFormat
    {
        EXCEL,
        EXCEL_PDF,
        CSV
    }
}
