using System.Text.RegularExpressions;

namespace LantaRix.VirtualCamera.Install;

/// <summary>Pure decision logic of the camera install helper — no filesystem, registry, or
/// process I/O, so every exit-code and edge rule is unit-testable.</summary>
public static class InstallPlan
{
    private const string CompanyDirectoryName = "LantaRix";
    private const string ComponentDirectoryName = "Camera";
    internal const string FilterDllFileName = "LantaRix.VirtualCamera.dll";

    // Dotted numeric segments + optional pre-release tail.
    private static readonly Regex VersionDirectoryLeafPattern = new(@"^[0-9]+(\.[0-9]+)*(-[0-9A-Za-z.\-]+)?$", RegexOptions.Compiled);

    /// <summary>
    /// This fixed root only gives IsVersionSafeAsPathLeaf a full path to normalize; nothing is ever
    /// created under it.
    /// </summary>
    private const string ProbeRoot = @"C:\LantaRixInstallerVersionProbe";

    private const string SelfDeleteTempPrefix = "LantaRixCameraUninstall-";

    /// <summary>Per-version directory the filter DLL is installed into.</summary>
    public static string TargetDirectory(string programFiles, string version)
        => Path.Combine(programFiles, CompanyDirectoryName, ComponentDirectoryName, version);

    /// <summary>…\LantaRix\Camera — the root every version directory lives under.</summary>
    public static string CameraRoot(string programFiles)
        => Path.Combine(programFiles, CompanyDirectoryName, ComponentDirectoryName);

    /// <summary>Full path of the installed filter DLL within its version directory.</summary>
    public static string TargetDll(string programFiles, string version)
        => Path.Combine(TargetDirectory(programFiles, version), FilterDllFileName);

    /// <summary>Whether the leaf looks like a per-version directory (dotted numeric segments
    /// with an optional pre-release tail) rather than an arbitrary user-placed one.</summary>
    public static bool IsVersionShapedDirectoryName(string leaf) => VersionDirectoryLeafPattern.IsMatch(leaf);

    /// <summary>True only when the fully-normalized target directory is inside the camera install
    /// root (root equality also rejected).</summary>
    public static bool IsWithinCameraRoot(string programFiles, string targetDirectory)
    {
        // The trailing separator rejects the root itself and sibling names that share its prefix,
        // such as a "Camera2" folder next to "Camera".
        var root = Path.GetFullPath(Path.Combine(programFiles, CompanyDirectoryName, ComponentDirectoryName)) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(targetDirectory).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The installer (and its DirectShow filter) is 64-bit only.</summary>
    public static bool IsSupportedProcessArchitecture(bool is64BitProcess) => is64BitProcess;

    /// <summary>Every existing version directory except <paramref name="keepVersion"/>'s
    /// (stale-version cleanup after a verified registration).</summary>
    public static IReadOnlyList<string> StaleVersionDirectories(IEnumerable<string> existingVersionDirs, string keepVersion)
    {
        var stale = new List<string>();
        foreach (var directory in existingVersionDirs)
        {
            // Separators are trimmed first so that a path ending in a slash still yields its leaf
            // rather than an empty name.
            var leaf = Path.GetFileName(directory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            // Matching ignores case because NTFS treats "1.0-RC" and "1.0-rc" as the same
            // directory.
            if (!string.Equals(leaf, keepVersion, StringComparison.OrdinalIgnoreCase))
            {
                stale.Add(directory);
            }
        }

        return stale;
    }

    /// <summary>Case-insensitive content comparison for the register/verify step.</summary>
    public static bool SameContent(string sha256A, string sha256B)
        => string.Equals(sha256A, sha256B, StringComparison.OrdinalIgnoreCase);

    /// <summary>True only when the fully-normalized target directory's last path segment is
    /// identically the requested version.</summary>
    public static bool TargetLeafMatchesVersion(string targetDirectory, string version)
        => string.Equals(Path.GetFileName(Path.GetFullPath(targetDirectory)), version, StringComparison.Ordinal);

    /// <summary>Whether <paramref name="version"/> survives the OS path normalization it
    /// would go through as a leaf directory name: .NET strips trailing dots/spaces and treats
    /// ':' as an NTFS alternate-data-stream (or drive) separator, so a value that does not
    /// round-trip as its own final segment would install under a different directory than it
    /// claims.</summary>
    public static bool IsVersionSafeAsPathLeaf(string version) => TargetLeafMatchesVersion(TargetDirectory(ProbeRoot, version), version);

    /// <summary>Sanity gate for the uninstall helper's operator-supplied per-user root: the
    /// fully-normalized path must end in LantaRix\Camera, so a wrong/empty value can never
    /// drive deletion outside a camera directory tree.</summary>
    public static bool IsSafeUserRuntimeDir(string path)
    {
        string normalized;
        try
        {
            // Any path that cannot be normalized is treated as unsafe rather than being allowed to
            // throw into the uninstall.
            normalized = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        var leaf = Path.GetFileName(normalized);
        // For a bare root path there is no parent, and the empty fallback makes the check fail.
        var parentLeaf = Path.GetFileName(Path.GetDirectoryName(normalized) ?? string.Empty);
        return string.Equals(leaf, ComponentDirectoryName, StringComparison.OrdinalIgnoreCase)
            && string.Equals(parentLeaf, CompanyDirectoryName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Whether the helper's own directory may be handed to the detached cleanup
    /// shell: it must lie inside <paramref name="tempRoot"/> and its leaf must carry the
    /// uninstaller's temp prefix.</summary>
    public static bool IsSelfDeletable(string baseDir, string tempRoot)
    {
        string tempPrefix;
        string normalized;
        try
        {
            // The temp root is normalized to end with exactly one separator, so prefix matching
            // cannot accept a sibling such as "Temp2".
            tempPrefix = Path.GetFullPath(tempRoot).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            normalized = Path.GetFullPath(baseDir);
        }
        catch (Exception exception) when (exception is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        if (!normalized.StartsWith(tempPrefix, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Only the directory leaf must carry the prefix, compared case-sensitively; nested
        // subfolders inside a prefixed folder fail.
        return Path.GetFileName(normalized.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar))
            .StartsWith(SelfDeleteTempPrefix, StringComparison.Ordinal);
    }
}
