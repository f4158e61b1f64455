using System.Threading.Tasks;
using Windows.Media.Capture;

namespace TikOverlay.Stt.WinRt;

/// <summary>
/// Создаёт и инициализирует MediaCapture для audio-only захвата речи
/// с указанного устройства (или с устройства по умолчанию).
/// </summary>
internal static class MediaCaptureFactory
{
    /// <summary>
    /// A null or empty device id leaves AudioDeviceId unset, so the system default input is used.
    /// Initialization failures propagate from InitializeAsync, after the capture is disposed.
    /// </summary>
    public static async Task<MediaCapture> CreateAsync(string? audioDeviceId)
    {
        var settings = new MediaCaptureInitializationSettings
        {
            StreamingCaptureMode = StreamingCaptureMode.Audio,
            MediaCategory        = MediaCategory.Speech,
        };

        if (!string.IsNullOrEmpty(audioDeviceId))
            settings.AudioDeviceId = audioDeviceId;

        var mc = new MediaCapture();
        try
        {
            await mc.InitializeAsync(settings);
        }
        catch
        {
            mc.Dispose();
            throw;
        }
        return mc;
    }
}
