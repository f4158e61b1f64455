/*
 * One invoice record of some kind. Apart from its id and kind, every field is nullable, so totals,
 * refunds, currency, status and link may each be absent.
 */
namespace TikOverlay.Shared.Commerce;

public class CommerceInvoiceDto
{
    public required string Id { get; set; }
    public required string Kind { get; set; }
    public DateTimeOffset? IssuedAt { get; set; }
    public long? TotalCents { get; set; }
    public long? RefundedCents { get; set; }
    public string? Currency { get; set; }
    public string? Status { get; set; }
    public string? Url { get; set; }
}
