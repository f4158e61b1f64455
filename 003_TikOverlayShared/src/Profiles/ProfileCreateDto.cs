/*
 * Profile creation body; Name is required and Type is optional.
 */
namespace TikOverlay.Shared.Profiles;

public class ProfileCreateDto
{
    public required string Name { get; set; }
    public ProfileType? Type { get; set; }
}
