using System.Collections.Generic;

namespace RaltaTia
{
    /// <summary>
    /// The signed update manifest, read by JavaScriptSerializer, so the member names are the JSON
    /// keys.
    /// </summary>
    public sealed class UpdateManifest
    {
        public int schema { get; set; }
        public string releaseVersion { get; set; }
        public string clientVersion { get; set; }
        public string minLauncherVersion { get; set; }
        public string baseUrl { get; set; }
        public string launchExe { get; set; }
        public ManifestDownload launcher { get; set; }
        public ManifestDownload bootstrap { get; set; }
        public List<ManifestFile> files { get; set; }
        public List<TransportPackage> packages { get; set; }
        public List<string> delete { get; set; }
    }

    /// <summary>
    /// A single download checked by size and SHA-256: the new launcher (with its version) or the
    /// bootstrap zip.
    /// </summary>
    public sealed class ManifestDownload
    {
        public string version { get; set; }
        public string url { get; set; }
        public long size { get; set; }
        public string sha256 { get; set; }
    }

    public sealed class ManifestFile
    {
        public string path { get; set; }
        public long size { get; set; }
        public string sha256 { get; set; }
        public bool critical { get; set; }
    }

    /// <summary>
    /// A zip holding several manifest files. files maps each path in the zip to its SHA-256.
    /// </summary>
    public sealed class TransportPackage
    {
        public string url { get; set; }
        public long size { get; set; }
        public string sha256 { get; set; }
        public Dictionary<string, string> files { get; set; }
    }
}
