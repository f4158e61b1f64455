namespace TikOverlay.Services.Subtitles;

/// <summary>
/// A speech-to-text engine as the subtitle host drives it: started and stopped by the host, fed
/// audio frames unless it manages its own input, and reporting partial and final text.
/// </summary>
public interface ISttEngine
{
    bool ManagesAudioInput { get; }
    event Action<string>? OnPartial;
    /// <summary>Raised with the final text and the language tag it was recognized in.</summary>
    event Action<string, string>? OnFinal;
    Task StartAsync(CancellationToken ct);
    Task StopAsync();
    void WriteFrame(byte[] pcm16Mono16k, int byteCount);
}

/// <summary>What the engine publishes to its host; Message is null where it has nothing to add.</summary>
public sealed record EngineStatus(EngineState State, string? Message);

public enum EngineState
{
    Running,
    Failed,
    PermissionDenied,
    FallbackLanguage,
    SpeechPrivacyNotAccepted,
}
