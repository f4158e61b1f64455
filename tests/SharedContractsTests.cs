/*
 * Pins the wire and validation contracts shared across the overlay: upload chunk arithmetic and
 * retry delays, guess-token parsing, round-settings bounds for each game, the known game ids, enum
 * and claim naming in JSON, and which optional DTO fields are written. Each JSON test uses the
 * default JsonSerializer options, so the naming and omission rules checked here come from the
 * types themselves rather than from serializer settings.
 */
using System.Text.Json;
using TikOverlay.Shared.Files;
using TikOverlay.Shared.Games;
using TikOverlay.Shared.Media;
using TikOverlay.Shared.Profiles;

// Several parts' tests change process-wide state (environment, console, static overrides).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public class SharedContractsTests
{
    [Fact]
    public void UploadPlanSplitsASizeIntoFullChunksAndAShorterLastOne()
    {
        // Chunks are 30,000,000 bytes, so 70,000,000 bytes give two full chunks and a
        // 10,000,000-byte tail.
        Assert.Equal(3, FileUploadProtocol.GetChunkCount(70_000_000));
        Assert.Equal(
            [30_000_000, 30_000_000, 10_000_000],
            Enumerable.Range(0, 3).Select(index => FileUploadProtocol.GetExpectedChunkLength(70_000_000, index)));
    }

    [Theory]
    [InlineData(60_000_000, 2, 30_000_000)]
    [InlineData(60_000_001, 3, 1)]
    [InlineData(1, 1, 1)]
    public void ChunkCountAndLastChunkLength(long sizeBytes, int chunkCount, int lastLength)
    {
        Assert.Equal(chunkCount, FileUploadProtocol.GetChunkCount(sizeBytes));
        Assert.Equal(lastLength, FileUploadProtocol.GetExpectedChunkLength(sizeBytes, chunkCount - 1));
    }

    [Fact]
    public void UploadPlanRefusesEmptySizesAndIndexesOutsideTheFile()
    {
        // A file needs at least one byte, and a chunk index must lie between 0 and count - 1, so a
        // 10-byte file has only index 0.
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetChunkCount(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetChunkCount(-1));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetExpectedChunkLength(0, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetExpectedChunkLength(10, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetExpectedChunkLength(10, -1));
    }

    [Fact]
    public void ChunkRetryDelayKnowsOnlyTheTwoRetries()
    {
        // Retry attempts are numbered from 1: the first waits one second and the second three, and
        // any other attempt number throws.
        Assert.Equal(TimeSpan.FromSeconds(1), FileUploadProtocol.GetChunkRetryDelay(1));
        Assert.Equal(TimeSpan.FromSeconds(3), FileUploadProtocol.GetChunkRetryDelay(2));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetChunkRetryDelay(0));
        Assert.Throws<ArgumentOutOfRangeException>(() => FileUploadProtocol.GetChunkRetryDelay(3));
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("", true)]
    [InlineData("!", true)]
    [InlineData("###", true)]
    [InlineData("####", false)]
    [InlineData("\U0001F600\U0001F600\U0001F600", true)]
    [InlineData("!a", false)]
    [InlineData("!1", false)]
    [InlineData("! ", false)]
    public void GuessPrefixIsUpToThreeRunesOfSymbols(string? prefix, bool valid)
        => Assert.Equal(valid, ConTextGuessToken.IsValidPrefix(prefix));

    [Theory]
    [InlineData("!apple", "!", "apple")]
    [InlineData("apple", "!", null)]
    [InlineData("  !!apple?  ", "", "apple")]
    [InlineData("¿apple!!", null, "apple")]
    [InlineData("apple-", "", "apple")]
    [InlineData("well-known", "", "well-known")]
    [InlineData("well--known", "", null)]
    [InlineData("abc1", "", null)]
    [InlineData("red apple", "", null)]
    [InlineData("?!", "", null)]
    [InlineData("", "", null)]
    [InlineData("cafe\u0301", "", "caf\u00e9")]
    public void GuessTokenIsOneWordAfterThePrefix(string input, string? prefix, string? expected)
    {
        // The token is empty whenever no word is found.
        var found = ConTextGuessToken.TryExtract(input, prefix, out var token);

        Assert.Equal(expected is not null, found);
        Assert.Equal(expected ?? "", token);
    }

    [Fact]
    public void BalloonSettingsBounds()
    {
        // Bounds seen here: clicks from 1 to 5, finite nonzero heights between -10,000 and 10,000,
        // and a speed factor where 2.0 passes but 1.25 does not.
        var valid = BalloonRoundSettings.Default;
        Assert.True(valid.IsValid());
        Assert.False((valid with { ClicksPerBalloon = 0 }).IsValid());
        Assert.False((valid with { ClicksPerBalloon = 6 }).IsValid());
        Assert.False((valid with { MinimumHeight = 0 }).IsValid());
        Assert.False((valid with { MinimumHeight = -10_001 }).IsValid());
        Assert.False((valid with { MaximumHeight = 0 }).IsValid());
        Assert.False((valid with { MaximumHeight = double.PositiveInfinity }).IsValid());
        Assert.False((valid with { BalloonSpeedFactor = 1.25 }).IsValid());
        Assert.True((valid with { ClicksPerBalloon = 5, MinimumHeight = -10_000, MaximumHeight = 10_000, BalloonSpeedFactor = 2.0 }).IsValid());
    }

    [Fact]
    public void ConTextSettingsBounds()
    {
        var valid = ConTextRoundSettings.Default;
        Assert.True(valid.IsValid());
        Assert.False((valid with { Prefix = "!a" }).IsValid());
        // An empty category mask and a bit at position 13 are refused, and so is a difficulty
        // outside the enum's defined values.
        Assert.False((valid with { CategoryMask = 0 }).IsValid());
        Assert.False((valid with { CategoryMask = 1 << 13 }).IsValid());
        Assert.False((valid with { Difficulty = (ConTextDifficulty)99 }).IsValid());
        Assert.True((valid with { Prefix = "!", CategoryMask = 1 }).IsValid());
    }

    [Fact]
    public void SplashSettingsAcceptOnlyPresetsAndSnapToTheNearest()
    {
        Assert.True(SplashRoundSettings.Default.IsValid());
        var custom = new SplashRoundSettings { BaseLengthMeters = 75, ExtensionMeters = 7, RandomBathersSeconds = int.MinValue, Ragdoll = false };
        Assert.False(custom.IsValid());

        // Snapping maps 75 to 50, 7 to 5 and int.MinValue to 0, and leaves Ragdoll as it is.
        var snapped = custom.SnapToPresets();

        Assert.Equal(new SplashRoundSettings { BaseLengthMeters = 50, ExtensionMeters = 5, RandomBathersSeconds = 0, Ragdoll = false }, snapped);
        Assert.True(snapped.IsValid());
    }

    [Fact]
    public void WokRacerSettingsRefuseUndefinedValues()
    {
        Assert.True(WokRacerRoundSettings.Default.IsValid());
        // Enum values cast from numbers outside the defined members are refused.
        Assert.False((WokRacerRoundSettings.Default with { TrackLength = (WokTrackLength)7 }).IsValid());
        Assert.False((WokRacerRoundSettings.Default with { RoundStart = (WokRoundStart)2 }).IsValid());
    }

    [Theory]
    [InlineData("balloon", true)]
    [InlineData("gta5", true)]
    [InlineData("context", true)]
    [InlineData("splash", true)]
    [InlineData("wokracer", true)]
    [InlineData("Balloon", false)]
    [InlineData("chess", false)]
    public void EveryDeclaredGameIsKnown(string id, bool known)
        => Assert.Equal(known, GameSessionProtocol.IsKnownGame(id));

    [Fact]
    public void EnumsTravelAsNamesOnly()
    {
        // With default options, the names come from the enum types themselves, and a numeric value
        // is refused.
        Assert.Equal("\"VeryHard\"", JsonSerializer.Serialize(ConTextDifficulty.VeryHard));
        Assert.Equal(WokTrackLength.Kurz, JsonSerializer.Deserialize<WokTrackLength>("\"Kurz\""));
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<ConTextDifficulty>("2"));
    }

    [Fact]
    public void LeaseClaimsUseTheAudClaim()
    {
        // Audience is written under the claim name aud, and a missing aud falls back to
        // GameSessionProtocol.Audience.
        var json = JsonSerializer.Serialize(new GameLeaseClaims { Audience = "runtime-b" });

        Assert.Contains("\"aud\":\"runtime-b\"", json);
        Assert.Equal("runtime-c", JsonSerializer.Deserialize<GameLeaseClaims>("{\"aud\":\"runtime-c\"}")!.Audience);
        Assert.Equal(GameSessionProtocol.Audience, JsonSerializer.Deserialize<GameLeaseClaims>("{}")!.Audience);
    }

    [Fact]
    public void NullOptionalFieldsAreLeftOutOfTheWire()
    {
        // The asset's unset optional members are omitted, while a set one such as TrimEndMs is
        // written.
        var asset = new MediaCatalogAssetDto { Id = "a", Name = "n", Kind = "k", SourceKind = "s", ContentType = "c" };
        var assetJson = JsonSerializer.Serialize(asset);
        Assert.DoesNotContain("createdAt", assetJson);
        Assert.DoesNotContain("trimStartMs", assetJson);
        Assert.Contains("\"trimEndMs\":5", JsonSerializer.Serialize(new MediaCatalogAssetDto
        {
            Id = "a", Name = "n", Kind = "k", SourceKind = "s", ContentType = "c", TrimEndMs = 5,
        }));

        // The copy request writes trimStartMs as an explicit null yet still omits
        // observedSourceDurationMs, so the two DTOs follow different rules.
        var copyJson = JsonSerializer.Serialize(new MediaCatalogCopyRequestDto { Name = "n" });
        Assert.Contains("\"trimStartMs\":null", copyJson);
        Assert.DoesNotContain("observedSourceDurationMs", copyJson);

        // BlobETag is absent from the serialized profile metadata.
        Assert.DoesNotContain("BlobETag", JsonSerializer.Serialize(new ProfileMetadataDto { Name = "p" }));
    }

    [Fact]
    public void DeleteResultNeverCarriesThePhysicalDeleteFlag()
    {
        // RequiresPhysicalDelete is set to true yet not serialized, and deserializing ignores it
        // even when the JSON carries it.
        var result = new MediaCatalogDeleteResultDto { Snapshot = new MediaCatalogSnapshotDto(), RequiresPhysicalDelete = true };

        Assert.DoesNotContain("RequiresPhysicalDelete", JsonSerializer.Serialize(result));
        Assert.False(JsonSerializer.Deserialize<MediaCatalogDeleteResultDto>(
            "{\"Snapshot\":{},\"RequiresPhysicalDelete\":true}")!.RequiresPhysicalDelete);
    }
}
