/*
 * A trial's status, with optional start and end times.
 */
namespace TikOverlay.Shared.Commerce;

public class TrialStatusDto
{
    public required string Status { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? EndsAt { get; set; }
}
