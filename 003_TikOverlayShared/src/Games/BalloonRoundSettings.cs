/*
 * Holds the settings for one balloon round as an immutable record with defaults. IsValid accepts 1
 * to 5 clicks, finite heights on both sides of zero within ±10000, and one of five speed factors.
 */
namespace TikOverlay.Shared.Games;

public sealed record BalloonRoundSettings
{
    public const double MinimumSupportedHeight = -10000.0;
    public const double MaximumSupportedHeight = 10000.0;
    public int ClicksPerBalloon { get; init; } = 2;
    public double MinimumHeight { get; init; } = -1000.0;
    public double MaximumHeight { get; init; } = 1000.0;
    public double BalloonSpeedFactor { get; init; } = 1.0;

    /// <summary>
    /// Exact double equality, so 1.25 or 0.7499 is rejected.
    /// </summary>
    public static bool IsSupportedBalloonSpeedFactor(double factor) =>
        factor is 0.5 or 0.75 or 1.0 or 1.5 or 2.0;

    public static BalloonRoundSettings Default { get; } = new();

    public bool IsValid()
    {
        // For example, the defaults (2 clicks, -1000/1000, factor 1.0) pass, while a MinimumHeight
        // of 0 fails.
        return ClicksPerBalloon >= 1 && ClicksPerBalloon <= 5
            && double.IsFinite(MinimumHeight)
            && double.IsFinite(MaximumHeight)
            && MinimumHeight >= MinimumSupportedHeight
            && MinimumHeight < 0.0
            && MaximumHeight > 0.0
            && MaximumHeight <= MaximumSupportedHeight
            && IsSupportedBalloonSpeedFactor(BalloonSpeedFactor);
    }
}
