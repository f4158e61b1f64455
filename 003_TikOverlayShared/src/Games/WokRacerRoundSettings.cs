/*
 * Round settings for the Wok Racer game as three enum choices. IsValid rejects values cast from
 * integers that fall outside each enum's defined members.
 */
namespace TikOverlay.Shared.Games;

public sealed record WokRacerRoundSettings
{
    public WokTrackLength TrackLength { get; init; } = WokTrackLength.Lang;
    public WokObstacleDensity ObstacleDensity { get; init; } = WokObstacleDensity.Mittel;
    /// <summary>
    /// Has no initializer, so it takes the enum's zero value.
    /// </summary>
    public WokRoundStart RoundStart { get; init; }

    public static WokRacerRoundSettings Default { get; } = new();

    public bool IsValid()
        => Enum.IsDefined(TrackLength) && Enum.IsDefined(ObstacleDensity) && Enum.IsDefined(RoundStart);
}
