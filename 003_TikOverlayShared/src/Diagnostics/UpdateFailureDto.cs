/*
 * Immutable report of a failed update on one install, with versions, channel, error category and
 * code, OS version and UTC timestamp. Target version and error code may be null, and init-only
 * properties fix every value once the object is created.
 */
namespace TikOverlay.Shared.Diagnostics;

public record UpdateFailureDto
{
    public required string InstallId { get; init; }
    public required string CurrentVersion { get; init; }
    public string? TargetVersion { get; init; }
    public required string Channel { get; init; }
    public required string ErrorCategory { get; init; }
    public string? ErrorCode { get; init; }
    public required string OsVersion { get; init; }
    public required DateTimeOffset TimestampUtc { get; init; }
}
