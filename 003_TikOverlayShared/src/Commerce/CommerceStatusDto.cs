/*
 * Snapshot of a user's plan and contract. The trial, subscription, twelve-month and voucher blocks
 * are each nullable, alongside a withdrawal window and an optional pending checkout.
 */
namespace TikOverlay.Shared.Commerce;

public class CommerceStatusDto
{
    public required string Plan { get; set; }
    public required string ContractKind { get; set; }
    public TrialStatusDto? Trial { get; set; }
    public SubscriptionBlockDto? Subscription { get; set; }
    public TwelveMonthBlockDto? TwelveMonth { get; set; }
    public VoucherBlockDto? Voucher { get; set; }
    public WithdrawalWindowDto? WithdrawalWindow { get; set; }
    /// <summary>
    /// Defaults to an empty list rather than null.
    /// </summary>
    public List<OpenDeclarationDto> OpenDeclarations { get; set; } = [];
    public PendingCheckoutDto? PendingCheckout { get; set; }
}
