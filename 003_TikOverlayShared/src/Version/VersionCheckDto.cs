namespace TikOverlay.Shared.Version;

/// <summary>
/// Response from GET /api/version/check.
/// </summary>
public class VersionCheckDto
{
    /// <summary>Latest released version (semver string, e.g. "2.0.0").</summary>
    public required string LatestVersion { get; set; }

    /// <summary>Direct download URL for the installer.</summary>
    public required string DownloadUrl { get; set; }

    /// <summary>Whether users must update before the app runs.</summary>
    public bool IsForced { get; set; }

    /// <summary>Minimum required version.</summary>
    public string? MinVersion { get; set; }

    /// <summary>Release notes to display in the update dialog.</summary>
    public string? ReleaseNotes { get; set; }
}
