using System.Data;

namespace Export.EducationTimes
{
    /// <summary>
    /// Data transfer object for the score export
    /// </summary>
    [System.Serializable]
    public class ScoreExportData
    {
        /// <summary>
        /// Gets or sets export data
        /// </summary>
        public DataTable Exports { get; set; }

        /// <summary>
        /// Gets or sets acknowledge export data
        /// </summary>
        public DataTable Acknowledge { get; set; }
    }
}
