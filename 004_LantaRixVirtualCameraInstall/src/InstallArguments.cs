using System.Text.RegularExpressions;

namespace LantaRix.VirtualCamera.Install;

/// <summary>The helper's validated command line: <c>--install &lt;dll&gt; &lt;version&gt;
/// [--allow-unsigned]</c>.</summary>
public sealed record InstallArguments(string SourceDll, string Version, bool AllowUnsigned)
{
    // Lexical backstop: letters, digits, dots and dashes only.
    private static readonly Regex VersionPattern = new(@"^[0-9A-Za-z.\-]+$", RegexOptions.Compiled);

    /// <summary>Parses <c>--install &lt;dll&gt; &lt;version&gt; [--allow-unsigned]</c>; returns null on
    /// any malformed/unsafe input (unsafe versions cannot form the per-version path).</summary>
    public static InstallArguments? Parse(string[] args)
    {
        // Only "--install dll version" and the same with one trailing flag are accepted; any other
        // argument count is a usage error.
        if (args.Length is not (3 or 4))
        {
            return null;
        }

        if (!string.Equals(args[0], "--install", StringComparison.Ordinal))
        {
            return null;
        }

        var sourceDll = args[1];
        var version = args[2];
        var allowUnsigned = false;
        if (args.Length == 4)
        {
            if (!string.Equals(args[3], "--allow-unsigned", StringComparison.Ordinal))
            {
                return null;
            }

            allowUnsigned = true;
        }

        // This regex only checks characters; "1.0." and "..." pass it, which is why the path
        // checks below are still needed.
        if (!VersionPattern.IsMatch(version))
        {
            return null;
        }

        // Dot-only versions name no per-version directory of their own; trailing '.' that .NET
        // normalization rewrites can survive this lexical check.
        if (version is "." or "..")
        {
            return null;
        }

        // This rejects values that normalization rewrites, for example a trailing dot that would
        // turn "1.0." into "1.0".
        if (!InstallPlan.IsVersionSafeAsPathLeaf(version))
        {
            return null;
        }

        return new InstallArguments(sourceDll, version, allowUnsigned);
    }
}
