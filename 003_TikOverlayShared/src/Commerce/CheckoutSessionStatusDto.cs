/*
 * A checkout session's status string and its completion time when one is set.
 */
namespace TikOverlay.Shared.Commerce;

public class CheckoutSessionStatusDto
{
    public required string Status { get; set; }
    public DateTimeOffset? CompletedAt { get; set; }
}
