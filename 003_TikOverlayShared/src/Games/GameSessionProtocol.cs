namespace TikOverlay.Shared.Games;

/// <summary>
/// Game id constants shared by the client and the game runtime.
/// </summary>
public static class GameSessionProtocol
{
    public const string Audience = "lantarix-game-runtime";
    /// <summary>
    /// Lease length cap of 60000 ms, one minute.
    /// </summary>
    public const long MaximumLeaseMilliseconds = 60_000;

    public const string Balloon = "balloon";
    public const string WokRacer = "wokracer";
    public const string ConText = "context";
    public const string Splash = "splash";
    public const string Gta5 = "gta5";

    /// <summary>
    /// Every declared game id, so IsKnownGame accepts each of them and rejects any other.
    /// </summary>
    public static readonly IReadOnlyList<string> KnownGames = [Balloon, WokRacer, ConText, Splash, Gta5];

    /// <summary>
    /// Ordinal, case-sensitive match, so "Balloon" is not known.
    /// </summary>
    public static bool IsKnownGame(string id) => KnownGames.Contains(id);
}

public sealed record GameStartRequest(string GameId, Guid LaunchId);
