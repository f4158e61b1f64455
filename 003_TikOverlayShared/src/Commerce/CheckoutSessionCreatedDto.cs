/*
 * Answers a checkout request with the session id, the URL and its expiry, the list price and the
 * amount due now in cents, and a nullable applied discount.
 */
namespace TikOverlay.Shared.Commerce;

public class CheckoutSessionCreatedDto
{
    public Guid CheckoutSessionId { get; set; }
    public required string Url { get; set; }
    public DateTimeOffset LsUrlExpiresAt { get; set; }
    public long PriceCents { get; set; }
    public long AmountDueNowCents { get; set; }
    public required string Currency { get; set; }
    public bool TrialForfeiture { get; set; }
    public AppliedDiscountDto? AppliedDiscount { get; set; }
}
