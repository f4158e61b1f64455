/*
 * Result of redeeming a voucher: the new access end and the months granted.
 */
namespace TikOverlay.Shared.Commerce;

public class VoucherRedeemResultDto
{
    public DateTimeOffset AccessEndsAt { get; set; }
    public int DurationMonths { get; set; }
}
