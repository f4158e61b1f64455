/*
 * Subscription status with required plan, status and usage. Pricing, interval and period end may
 * be null, and VariantPricings defaults to an empty list.
 */
namespace TikOverlay.Shared.Subscriptions;

/// <summary>
/// Response from GET /api/subscriptions/status.
/// </summary>
public class SubscriptionStatusDto
{
    public required string Plan { get; set; }
    public required string Status { get; set; }
    public DateTimeOffset? CurrentPeriodEnd { get; set; }
    public required EntitlementUsageDto Usage { get; set; }
    public PlanPricingDto? Pricing { get; set; }
    public string? CurrentInterval { get; set; }
    public List<SubscriptionPricingDto> VariantPricings { get; set; } = [];
}
