/*
 * Holds one update-failure diagnostic report, which the orchestrator fills in when checking,
 * downloading or applying an update fails.
 */
namespace Lantarix.Bootstrap;

public sealed record UpdateFailurePayload(
    string InstallId,
    string CurrentVersion,
    string? TargetVersion,
    string Channel,
    string ErrorCategory,
    string ErrorCode,
    string OsVersion,
    DateTimeOffset TimestampUtc);
