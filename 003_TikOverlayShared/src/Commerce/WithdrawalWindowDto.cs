/*
 * Whether a withdrawal window is active, and the moment it lasts until.
 */
namespace TikOverlay.Shared.Commerce;

public class WithdrawalWindowDto
{
    public bool Active { get; set; }
    public DateTimeOffset Until { get; set; }
}
