/*
 * Wraps the applied-discount details returned for a discount code preview.
 */
namespace TikOverlay.Shared.Commerce;

public class DiscountCodePreviewDto
{
    public required AppliedDiscountDto AppliedDiscount { get; set; }
}
