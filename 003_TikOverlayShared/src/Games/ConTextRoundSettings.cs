namespace TikOverlay.Shared.Games;

/// <summary>Per-run ConText configuration sent apart from the stable game id.</summary>
public sealed record ConTextRoundSettings
{
    /// <summary>Bitwise all-category mask: bits 0 through 12.</summary>
    public const int AllCategories = 8191;

    /// <summary>
    /// An empty prefix passes validation, and guesses then need no prefix.
    /// </summary>
    public string Prefix { get; init; } = "";
    public bool ReadGuessesAloud { get; init; }
    public int CategoryMask { get; init; } = AllCategories;
    public bool ShowCategory { get; init; } = true;
    public bool ShowSubcategory { get; init; }
    public ConTextDifficulty Difficulty { get; init; } = ConTextDifficulty.Easy;

    /// <summary>
    /// The mask needs at least one bit set and no bits above bit 12; e.g. 8192 fails.
    /// </summary>
    public bool IsValid() =>
        ConTextGuessToken.IsValidPrefix(Prefix) &&
        CategoryMask != 0 &&
        (CategoryMask & ~AllCategories) == 0 &&
        Enum.IsDefined(Difficulty);

    public static ConTextRoundSettings Default { get; } = new();
}
