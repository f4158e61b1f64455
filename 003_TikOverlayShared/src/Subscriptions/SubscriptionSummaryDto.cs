namespace TikOverlay.Shared.Subscriptions;

/// <summary>
/// Compact subscription fields embedded in the user info.
/// </summary>
public class SubscriptionSummaryDto
{
    /// <summary>
    /// Same plan and status fields as the full status response, without usage counters.
    /// </summary>
    public required string Plan { get; set; }
    public required string Status { get; set; }
    public DateTimeOffset? CurrentPeriodEnd { get; set; }

    /// <summary>
    /// End of the access grace window after a failed renewal payment.
    /// </summary>
    public DateTimeOffset? DunningEndDate { get; set; }

    /// <summary>
    /// Pricing may be null for plans with no paid variant; VariantPricings defaults to an empty
    /// list.
    /// </summary>
    public PlanPricingDto? Pricing { get; set; }
    public string? CurrentInterval { get; set; }
    public List<SubscriptionPricingDto> VariantPricings { get; set; } = [];
}
