/*
 * Holds a user's id, display name and email, all three required at construction.
 */
namespace TikOverlay.Shared.Auth;

public class CurrentUser
{
    public required string UserId { get; set; }
    public required string DisplayName { get; set; }
    public required string Email { get; set; }
}
