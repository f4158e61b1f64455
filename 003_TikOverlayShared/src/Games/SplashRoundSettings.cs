/*
 * Round settings for the Splash game, with the numeric settings limited to fixed preset lists.
 * IsValid checks each of the three numbers against its list. SnapToPresets returns a copy in which
 * each number is replaced by its nearest preset via Nearest. The two flags are copied unchanged.
 */
namespace TikOverlay.Shared.Games;

public sealed record SplashRoundSettings
{
    public static IReadOnlyList<int> AllowedBaseLengthMeters { get; } = [50, 100, 200, 500, 1000];
    public static IReadOnlyList<int> AllowedExtensionMeters { get; } = [2, 5, 10, 20];
    public static IReadOnlyList<int> AllowedRandomBathersSeconds { get; } = [0, 30, 60, 120, 300];

    public int BaseLengthMeters { get; init; } = 100;
    public int ExtensionMeters { get; init; } = 5;
    public bool KeepExtensionAfterWin { get; init; }
    public int RandomBathersSeconds { get; init; }
    public bool Ragdoll { get; init; } = true;

    /// <summary>
    /// The defaults of 100, 5 and 0 all appear in the preset lists, so Default.IsValid() is true.
    /// Init-only properties mean callers change a copy made with with, never this shared instance.
    /// </summary>
    public static SplashRoundSettings Default { get; } = new();

    public bool IsValid()
    {
        return AllowedBaseLengthMeters.Contains(BaseLengthMeters)
            && AllowedExtensionMeters.Contains(ExtensionMeters)
            && AllowedRandomBathersSeconds.Contains(RandomBathersSeconds);
    }

    public SplashRoundSettings SnapToPresets()
    {
        return this with
        {
            BaseLengthMeters = Nearest(AllowedBaseLengthMeters, BaseLengthMeters),
            ExtensionMeters = Nearest(AllowedExtensionMeters, ExtensionMeters),
            RandomBathersSeconds = Nearest(AllowedRandomBathersSeconds, RandomBathersSeconds),
        };
    }

    /// <summary>
    /// Reads allowed[0] first, so the list must not be empty.
    /// </summary>
    private static int Nearest(IReadOnlyList<int> allowed, int value)
    {
        var best = allowed[0];
        foreach (var candidate in allowed)
        {
            // Strict less-than keeps the first closest entry, so ties go to the earlier one: 75
            // sits equally between 50 and 100 and snaps to 50. The subtraction is done in long so
            // that values near the int limits cannot overflow.
            if (Math.Abs((long)candidate - value) < Math.Abs((long)best - value))
                best = candidate;
        }
        return best;
    }
}
