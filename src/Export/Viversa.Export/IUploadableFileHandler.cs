using System.IO;

namespace Viversa.Export
{
    /// <summary>An export file for the caller to take: its name and its content.</summary>
    public interface IUploadableFileHandler
    {
        string FileName { get; }

        Stream DataStream { get; }
    }
}
