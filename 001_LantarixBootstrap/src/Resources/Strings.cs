/*
 * Exposes the localized splash-screen texts. Each property looks up a resource with the same name
 * as the property, in the current UI culture, and throws when that resource is absent.
 */
using System.Globalization;
using System.Resources;

namespace Lantarix.Bootstrap.Resources;

public static class Strings
{
    /// <summary>
    /// The base name must match the manifest name of the embedded Strings resources in this
    /// assembly, or the lookups cannot find their entries.
    /// </summary>
    private static readonly ResourceManager _rm = new ResourceManager(
        "Lantarix.Bootstrap.Resources.Strings",
        typeof(Strings).Assembly);

    /// <summary>
    /// CallerMemberName fills key with the calling property's name, so SplashStarting looks up
    /// "SplashStarting". A missing entry throws instead of leaving a null on the splash.
    /// </summary>
    private static string Get([System.Runtime.CompilerServices.CallerMemberName] string key = "")
        => _rm.GetString(key, CultureInfo.CurrentUICulture)
            ?? throw new MissingManifestResourceException($"Bootstrap splash string '{key}' missing from Resources/Strings.resx.");

    /// <summary>
    /// Some of these texts are format strings: RunAsync fills SplashDownloading with the target
    /// version and SplashRetrying with the attempt number and the attempt limit.
    /// </summary>
    public static string SplashStarting => Get();
    public static string SplashCheckingForUpdates => Get();
    public static string SplashUpToDate => Get();
    public static string SplashUpdateUnavailable => Get();
    public static string SplashDownloading => Get();
    public static string SplashRetrying => Get();
    public static string SplashApplying => Get();
    public static string SplashCancelled => Get();
    public static string SplashRestarting => Get();
    public static string SplashReleaseNotes => Get();
}
