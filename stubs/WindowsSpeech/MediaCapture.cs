// Stand-in for the Windows.Media.Capture microphone, so part 002 builds and runs off Windows.
namespace Windows.Media.Capture;

public enum StreamingCaptureMode { Audio }

public enum MediaCategory { Speech }

public sealed class MediaCaptureInitializationSettings
{
    public StreamingCaptureMode StreamingCaptureMode { get; set; }
    public MediaCategory MediaCategory { get; set; }
    public string? AudioDeviceId { get; set; }
}

/// <summary>Opens the microphone named by the settings (the default one when none is named), audio only.</summary>
public sealed class MediaCapture : IDisposable
{
    public Task InitializeAsync(MediaCaptureInitializationSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
