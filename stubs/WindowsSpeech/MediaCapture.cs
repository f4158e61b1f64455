// Stand-in for the Windows.Media.Capture microphone, so part 002 builds and runs off Windows.
using System.Runtime.InteropServices;

namespace Windows.Media.Capture;

public enum StreamingCaptureMode { Audio }

public enum MediaCategory { Speech }

public sealed class MediaCaptureInitializationSettings
{
    public StreamingCaptureMode StreamingCaptureMode { get; set; }
    public MediaCategory MediaCategory { get; set; }
    public string? AudioDeviceId { get; set; }
}

/// <summary>
/// Opens the microphone named by the settings (the default one when none is named), audio only.
/// Besides the default, the microphones are the ids in WINDOWS_AUDIO_DEVICES (comma-separated).
/// </summary>
public sealed class MediaCapture : IDisposable
{
    public Task InitializeAsync(MediaCaptureInitializationSettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);
        var devices = (Environment.GetEnvironmentVariable("WINDOWS_AUDIO_DEVICES") ?? "").Split(',', StringSplitOptions.TrimEntries);
        if (!string.IsNullOrEmpty(settings.AudioDeviceId) && !devices.Contains(settings.AudioDeviceId))
        {
            throw new COMException($"Audio capture device '{settings.AudioDeviceId}' was not found.");
        }

        return Task.CompletedTask;
    }

    public void Dispose()
    {
    }
}
