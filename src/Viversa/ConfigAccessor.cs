namespace Viversa
{
    /// <summary>Access to the program's configuration folders.</summary>
    public static class ConfigAccessor
    {
        /// <summary>The folder that holds a folder for each mandator.</summary>
        public static string ConfigurationBasePath { get; set; }
    }
}
