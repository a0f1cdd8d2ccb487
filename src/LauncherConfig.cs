namespace RaltaTia
{
    /// <summary>
    /// Contents of launcher.config.json, read by JavaScriptSerializer, so the member names are the
    /// JSON keys.
    /// </summary>
    public sealed class LauncherConfig
    {
        public string manifestUrl { get; set; }
        public string signatureUrl { get; set; }
        public string websiteUrl { get; set; }
        public string supportUrl { get; set; }
        public bool allowHttpLocalhost { get; set; }
    }
}
