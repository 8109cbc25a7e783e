// Stand-in for the Squirrel (squirrel.windows) library (not served by any package registry here): an
// update manager that only reads the release list. CheckForUpdate fetches "<address>/RELEASES" (a web
// address through the IFileDownloader, or a local folder), reads its "SHA1 file-name size" lines, takes
// each version from a full package's file name (Name-1.2.3-full.nupkg; other lines are skipped) and
// compares it with the version of the running program. Downloading, installing, restarting and
// shortcuts are not done: those methods throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private const string NotSupported = " is not supported by this stand-in of Squirrel; only the release list is read.";
        private readonly string _urlOrPath;
        private readonly IFileDownloader _downloader;

        /// <param name="applicationName">Not used by this stand-in.</param>
        /// <param name="rootDirectory">Not used by this stand-in.</param>
        public UpdateManager(string urlOrPath, string applicationName = null, string rootDirectory = null, IFileDownloader urlDownloader = null)
        {
            _urlOrPath = urlOrPath ?? throw new ArgumentNullException(nameof(urlOrPath));
            _downloader = urlDownloader ?? new FileDownloader(new System.Net.WebClient());
        }

        public async Task<UpdateInfo> CheckForUpdate()
        {
            var releases = ReleaseEntry.ParseReleaseFile(await ReadReleasesFile());
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly();
            var current = new ReleaseEntry(new SemanticVersion(assembly.GetName().Version));
            var newer = releases.Where(r => r.Version > current.Version).OrderBy(r => r.Version).ToList();
            return new UpdateInfo(current, newer.LastOrDefault() ?? current, newer);
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releasesToDownload) => throw new NotSupportedException("Downloading releases" + NotSupported);

        public Task<string> ApplyReleases(UpdateInfo updateInfo) => throw new NotSupportedException("Applying releases" + NotSupported);

        public Task<ReleaseEntry> UpdateApp() => throw new NotSupportedException("Updating the app" + NotSupported);

        public void CreateShortcutsForExecutable(string exeName, ShortcutLocation locations, bool updateOnly, string programArguments = null, string icon = null)
            => throw new NotSupportedException("Creating shortcuts" + NotSupported);

        public void RemoveShortcutsForExecutable(string exeName, ShortcutLocation locations)
            => throw new NotSupportedException("Removing shortcuts" + NotSupported);

        public static void RestartApp(string exeToStart = null, string arguments = null)
            => throw new NotSupportedException("Restarting the app" + NotSupported);

        /// <summary>Nothing to release: the manager holds no files or connections.</summary>
        public void Dispose()
        {
        }

        private async Task<string> ReadReleasesFile()
        {
            byte[] bytes;
            if (Uri.TryCreate(_urlOrPath, UriKind.Absolute, out var uri) && !uri.IsFile)
            {
                bytes = await _downloader.DownloadUrl(_urlOrPath.TrimEnd('/') + "/RELEASES");
            }
            else
            {
                bytes = File.ReadAllBytes(Path.Combine(uri != null ? uri.LocalPath : _urlOrPath, "RELEASES"));
            }
            return Encoding.UTF8.GetString(bytes).TrimStart('\uFEFF');
        }
    }

    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, ReleaseEntry futureReleaseEntry, List<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            FutureReleaseEntry = futureReleaseEntry;
            ReleasesToApply = releasesToApply;
        }

        /// <summary>The running program's version.</summary>
        public ReleaseEntry CurrentlyInstalledVersion { get; }

        /// <summary>The newest release, or the running version when no release is newer.</summary>
        public ReleaseEntry FutureReleaseEntry { get; }

        /// <summary>The releases newer than the running version, oldest first.</summary>
        public List<ReleaseEntry> ReleasesToApply { get; }
    }

    public class ReleaseEntry
    {
        private static readonly Regex Line = new Regex(@"^\s*[0-9a-fA-F]{40}\s+(?<file>\S+)\s+\d+\s*$");
        private static readonly Regex FullPackage = new Regex(@"-(?<version>\d+(\.\d+){1,3})-full\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(SemanticVersion version)
        {
            Version = version;
        }

        public SemanticVersion Version { get; }

        internal static List<ReleaseEntry> ParseReleaseFile(string text)
        {
            var entries = new List<ReleaseEntry>();
            foreach (var raw in text.Split('\n'))
            {
                var line = Line.Match(raw);
                if (!line.Success) continue;
                var package = FullPackage.Match(line.Groups["file"].Value);
                if (!package.Success) continue;
                entries.Add(new ReleaseEntry(new SemanticVersion(System.Version.Parse(package.Groups["version"].Value))));
            }
            return entries;
        }
    }

    /// <summary>A release version; missing build or revision numbers count as 0, so 1.2.3 equals 1.2.3.0.</summary>
    public sealed class SemanticVersion : IComparable<SemanticVersion>, IEquatable<SemanticVersion>
    {
        public SemanticVersion(Version version)
        {
            if (version == null) throw new ArgumentNullException(nameof(version));
            Version = new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }

        public Version Version { get; }

        public int CompareTo(SemanticVersion other) => other is null ? 1 : Version.CompareTo(other.Version);
        public bool Equals(SemanticVersion other) => CompareTo(other) == 0;
        public override bool Equals(object obj) => Equals(obj as SemanticVersion);
        public override int GetHashCode() => Version.GetHashCode();
        public override string ToString() => Version.ToString(Version.Revision == 0 ? 3 : 4);

        public static bool operator <(SemanticVersion a, SemanticVersion b) => Compare(a, b) < 0;
        public static bool operator >(SemanticVersion a, SemanticVersion b) => Compare(a, b) > 0;

        private static int Compare(SemanticVersion a, SemanticVersion b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
    }

    [Flags]
    public enum ShortcutLocation
    {
        StartMenu = 1,
        Desktop = 2,
        Startup = 4,
    }
}
