/*
 * Reports a discount code applied to a price: its terms, currency and the resulting cent amounts,
 * plus a nullable regular amount and duration in months.
 */
namespace TikOverlay.Shared.Commerce;

public class AppliedDiscountDto
{
    public required string Code { get; set; }
    public required string Classification { get; set; }
    public required string AmountType { get; set; }
    public long Amount { get; set; }
    public required string Duration { get; set; }
    public int? DurationInMonths { get; set; }
    public required string Currency { get; set; }
    /// <summary>
    /// All money fields here are whole cents, so this type does no fractional rounding.
    /// </summary>
    public long SubtotalCents { get; set; }
    public long DiscountCents { get; set; }
    public long AmountDueNowCents { get; set; }
    public long? RegularAmountCents { get; set; }
    public required string Presentation { get; set; }
}
