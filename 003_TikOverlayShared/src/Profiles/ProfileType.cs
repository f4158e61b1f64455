/*
 * Kinds of profile data, implicitly numbered zero to five in order.
 */
namespace TikOverlay.Shared.Profiles
{
    public enum ProfileType
    {
        Profile,
        Device,
        Library,
        UserPreferences,
        Points,
        PointsArchive
    }
}
