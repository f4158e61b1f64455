/*
 * Carries a voucher code, which is nullable, so the receiver must check it.
 */
namespace TikOverlay.Shared.Commerce;

public class VoucherRequestDto
{
    public string? Code { get; set; }
}
