using System.Text.Json;

namespace Lantarix.Bootstrap;

/// <summary>
/// Local record of a failed update; Reason is download_failed or apply_failed.
/// </summary>
public sealed record ApplyFailureMarker(
    string Reason,
    string PreviousVersion,
    string AttemptedVersion,
    string Channel,
    string Message,
    DateTimeOffset TimestampUtc);

public static class MarkerFileWriter
{
    public const string FileName = "apply-failure.json";

    /// <summary>
    /// Writes the marker into the app's data folder. A write failure is only logged, because the
    /// caller calls this outside any try and must still return Launch.
    /// </summary>
    public static void WriteApplyFailure(ApplyFailureMarker marker)
    {
        try
        {
            File.WriteAllText(Path.Combine(SettingsReader.DataDirectory, FileName), JsonSerializer.Serialize(marker));
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            BootstrapLog.Warn("marker_write_failed", exception);
        }
    }
}
