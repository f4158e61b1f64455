/*
 * A voucher's redemption time, access end and length in months, all nullable.
 */
namespace TikOverlay.Shared.Commerce;

public class VoucherBlockDto
{
    public DateTimeOffset? AccessEndsAt { get; set; }
    public DateTimeOffset? RedeemedAt { get; set; }
    public int? DurationMonths { get; set; }
}
