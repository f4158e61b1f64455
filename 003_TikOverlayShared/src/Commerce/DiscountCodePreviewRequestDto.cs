/*
 * Asks for a discount preview. Product, code and language are all nullable.
 */
namespace TikOverlay.Shared.Commerce;

public class DiscountCodePreviewRequestDto
{
    public string? ProductCode { get; set; }
    public string? DiscountCode { get; set; }
    public string? Language { get; set; }
}
