/*
 * Subscription state: a required status plus nullable renewal, price, cancellation and end dates
 * and references. The price is in cents, with the currency held separately.
 */
namespace TikOverlay.Shared.Commerce;

public class SubscriptionBlockDto
{
    public required string Status { get; set; }
    public DateTimeOffset? RenewsAt { get; set; }
    public long? PriceCents { get; set; }
    public string? Currency { get; set; }
    public DateTimeOffset? CancelledAt { get; set; }
    public DateTimeOffset? EndsAt { get; set; }
    public string? PublicReference { get; set; }
    public string? LsSubscriptionId { get; set; }
}
