/*
 * A voucher code and the whole number of months it grants.
 */
namespace TikOverlay.Shared.Commerce;

public class VoucherPreviewDto
{
    public required string Code { get; set; }
    public int DurationMonths { get; set; }
}
