/*
 * A twelve-month purchase: purchase time, access end and references, all nullable.
 */
namespace TikOverlay.Shared.Commerce;

public class TwelveMonthBlockDto
{
    public DateTimeOffset? PurchasedAt { get; set; }
    public DateTimeOffset? AccessEndsAt { get; set; }
    public string? PublicReference { get; set; }
    public string? LsOrderId { get; set; }
}
