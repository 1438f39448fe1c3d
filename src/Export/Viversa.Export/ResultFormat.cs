namespace Viversa.BizObjects.BOReports
{
    /// <summary>The form of a report's result.</summary>
    public enum ResultFormat
    {
        TableResult
    }
}
