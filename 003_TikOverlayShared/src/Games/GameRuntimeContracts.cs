/*
 * Defines the JSON shapes for game sessions: renew and stop requests keyed by session and launch,
 * per-game access status, and a lease response pairing a signed lease string with its claims and
 * current status.
 */
using System.Text.Json.Serialization;

namespace TikOverlay.Shared.Games;

public sealed record GameRenewRequest(Guid SessionId, Guid LaunchId, long Sequence);
public sealed record GameStopRequest(Guid SessionId, Guid LaunchId);
public sealed record GameAccessDto(string GameId, string AccessKind, string Code, bool CanStart);
public sealed record ActiveGameSessionDto(
    Guid SessionId,
    string GameId,
    string DeviceName,
    DateTimeOffset ExpiresAt);
public sealed record GameAccessStatusDto(GameAccessDto[] Games, ActiveGameSessionDto ActiveSession);
public sealed record GameLeaseResponseDto(
    string SignedLease,
    GameLeaseClaims Lease,
    GameAccessStatusDto Status);

public sealed record GameLeaseClaims
{
    /// <summary>
    /// Serialized as the short key aud; if not set, it takes the protocol's audience constant.
    /// </summary>
    [JsonPropertyName("aud")]
    public string Audience { get; init; } = GameSessionProtocol.Audience;
    public Guid UserId { get; init; }
    public string GameId { get; init; } = "";
    public Guid SessionId { get; init; }
    public Guid LaunchId { get; init; }
    public long Sequence { get; init; }
    public long IssuedAtUnixMilliseconds { get; init; }
    public long ExpiresAtUnixMilliseconds { get; init; }
    public string AccessKind { get; init; } = "none";
}

public sealed class NamesOnlyEnumConverter<TEnum> : JsonStringEnumConverter<TEnum>
    where TEnum : struct, Enum
{
    /// <summary>
    /// A null naming policy keeps enum names as declared, and integer values are not accepted.
    /// </summary>
    public NamesOnlyEnumConverter() : base(namingPolicy: null, allowIntegerValues: false) { }
}
