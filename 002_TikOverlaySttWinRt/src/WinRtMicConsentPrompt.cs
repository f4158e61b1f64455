using System.Threading.Tasks;

namespace TikOverlay.Stt.WinRt;

internal enum MicAccessStatus
{
    Allowed,
    Denied,
    Unspecified,
}

/// <summary>
/// Mic consent gate. Always reports Allowed, so the caller doesn't block
/// on consent.
/// </summary>
internal static class WinRtMicConsentPrompt
{
    /// <summary>
    /// Never prompts and never returns Denied or Unspecified; access failures surface later when
    /// the capture is opened.
    /// </summary>
    public static Task<MicAccessStatus> RequestAsync()
    {
        return Task.FromResult(MicAccessStatus.Allowed);
    }
}
