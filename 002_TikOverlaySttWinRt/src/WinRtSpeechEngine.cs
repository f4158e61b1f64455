using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using TikOverlay.Services.Subtitles;
using Windows.Globalization;
using Windows.Media.Capture;
using Windows.Media.SpeechRecognition;

namespace TikOverlay.Stt.WinRt;

/// <summary>
/// Speech engine on top of Windows.Media.SpeechRecognition.SpeechRecognizer.
///
/// Lifecycle:
///   StartAsync(ct)  → open audio capture → resolve recognizer for the requested language → start continuous dictation
///   restart on every Completed event with linear backoff (up to 5s)
///   StopAsync()     → cancel the session + dispose the audio capture
///
/// Partials fire OnPartial; finalised utterances fire OnFinal.
/// </summary>
public class WinRtSpeechEngine : ISttEngine, IAsyncDisposable
{
    private readonly string _language;
    private readonly string? _micDeviceId;
    private readonly Action<EngineStatus>? _publishStatus;

    private SpeechRecognizer? _recognizer;
    private MediaCapture? _audioCapture;
    private string _activeLanguageTag;
    private int _restartCount;
    /// <summary>
    /// Set to 1 by StopAsync and never reset, so once stopped this instance never auto-restarts
    /// again.
    /// </summary>
    private int _userCancelInProgress;   // 0/1

    public bool ManagesAudioInput => true;

    public event Action<string>? OnPartial;
    public event Action<string, string>? OnFinal;

    public WinRtSpeechEngine(string language, string? micDeviceId,
                             Action<EngineStatus>? publishStatus = null)
    {
        _language = language;
        _micDeviceId = micDeviceId;
        _publishStatus = publishStatus;
        _activeLanguageTag = language;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        try
        {
            // 1. Mic consent gate.
            await WinRtMicConsentPrompt.RequestAsync();

            // 2. Open the audio capture for the selected mic; without it the
            //    engine doesn't start.
            try
            {
                // UnauthorizedAccessException reports PermissionDenied; every other capture
                // failure reports Failed with its message.
                _audioCapture = await MediaCaptureFactory.CreateAsync(_micDeviceId);
            }
            catch (UnauthorizedAccessException ex)
            {
                _publishStatus?.Invoke(new EngineStatus(EngineState.PermissionDenied, ex.Message));
                return;
            }
            catch (Exception ex)
            {
                _publishStatus?.Invoke(new EngineStatus(EngineState.Failed, ex.Message));
                return;
            }

            // Resolve a recognizer for the requested language. If the OS lacks
            // the language, the fallback recognizer uses the display language;
            // the actual language tag is surfaced back to the UI.
            var resolved = LanguagePackResolver.Resolve(_language);

            _recognizer = resolved.Recognizer;
            // The tag attached to every final result; after fallback it is the display language,
            // not the requested one.
            _activeLanguageTag = resolved.ActualLanguage.LanguageTag;

            // 3. Topic constraint: dictation.
            var constraint = new SpeechRecognitionTopicConstraint(
                SpeechRecognitionScenario.Dictation, "dictation");
            // Clearing first keeps dictation as the only constraint if the recognizer arrives with
            // constraints already set.
            _recognizer.Constraints.Clear();
            _recognizer.Constraints.Add(constraint);

            var compile = await _recognizer.CompileConstraintsAsync();
            if (compile.Status != SpeechRecognitionResultStatus.Success)
            {
                _publishStatus?.Invoke(new EngineStatus(EngineState.Failed,
                    $"Dictation constraint compilation failed: {compile.Status}"));
                return;
            }

            // 4. Tell the SDK we're not bounded by per-utterance silence; we
            //    sustain a continuous session.
            try
            {
                // Very long initial-silence and babble timeouts keep the session from ending on
                // quiet or noise; the short end-silence timeout finalizes each phrase after 500 ms
                // of silence.
                _recognizer.Timeouts.InitialSilenceTimeout = TimeSpan.FromHours(24);
                _recognizer.Timeouts.EndSilenceTimeout       = TimeSpan.FromMilliseconds(500);
                _recognizer.Timeouts.BabbleTimeout         = TimeSpan.FromHours(24);
            }
            catch { /* non-fatal */ }

            // 5. Subscribe.
            _recognizer.HypothesisGenerated += (_, args) =>
            {
                var text = args.Hypothesis.Text ?? string.Empty;
                OnPartial?.Invoke(text);
            };

            _recognizer.ContinuousRecognitionSession.ResultGenerated += (_, args) =>
            {
                var text = args.Result.Text ?? string.Empty;
                if (!string.IsNullOrWhiteSpace(text))
                {
                    // Resetting here makes the backoff grow only across restarts that produced no
                    // text.
                    Interlocked.Exchange(ref _restartCount, 0); // session producing real output
                    OnFinal?.Invoke(text, _activeLanguageTag);
                }
            };

            // Async void handler: exceptions outside the try would be unobserved, so everything
            // after the guard stays inside try/catch.
            _recognizer.ContinuousRecognitionSession.Completed += async (_, args) =>
            {
                // If we deliberately cancelled (StopAsync), don't restart.
                if (Volatile.Read(ref _userCancelInProgress) != 0 ||
                    args.Status == SpeechRecognitionResultStatus.UserCanceled)
                    return;

                // Restart with linear backoff up to 5s.
                var n = Interlocked.Increment(ref _restartCount);
                // Linear backoff: restart 1 waits 500 ms, restart 3 waits 1500 ms, restart 10 and
                // later wait 5000 ms.
                var backoff = Math.Min(500 * n, 5000);
                try
                {
                    await Task.Delay(backoff).ConfigureAwait(false);
                    // The recognizer may be cleared by DisposeAsync, or the engine stopped by
                    // StopAsync, during the delay.
                    if (_recognizer == null || Volatile.Read(ref _userCancelInProgress) != 0) return;
                    await _recognizer.ContinuousRecognitionSession.StartAsync();

                    // If the recognizer is still Idle right after StartAsync,
                    // surface the zombie state via the status hook.
                    try
                    {
                        // Idle right after a successful start means the session is not listening;
                        // this is only reported, not retried.
                        if (_recognizer.State == SpeechRecognizerState.Idle)
                        {
                            _publishStatus?.Invoke(new EngineStatus(EngineState.Failed,
                                "Recognizer zombie after restart"));
                        }
                    }
                    catch { /* recognizer may be disposed mid-completion; non-fatal */ }
                }
                catch (Exception ex)
                {
                    // No Completed event follows a failed restart, so recognition has stopped.
                    _publishStatus?.Invoke(new EngineStatus(EngineState.Failed, ex.Message));
                }
            };

            // Handlers are attached before starting so no result or Completed event is missed.
            await _recognizer.ContinuousRecognitionSession.StartAsync();

            // Fire status: the session is running.
            _publishStatus?.Invoke(new EngineStatus(EngineState.Running, null));

            // Published after Running so the UI shows the fallback notice last.
            if (resolved.IsFallback)
            {
                var msg = $"Requested language '{_language}' not installed; using '{_activeLanguageTag}'";
                _publishStatus?.Invoke(new EngineStatus(EngineState.FallbackLanguage, msg));
            }
        }
        catch (COMException ex) when (ex.HResult == unchecked((int)0x80045509))
        {
            // Speech privacy policy not accepted.
            _publishStatus?.Invoke(new EngineStatus(EngineState.SpeechPrivacyNotAccepted, null));
        }
        catch (Exception ex)
        {
            // Any other start failure leaves nothing running.
            _publishStatus?.Invoke(new EngineStatus(EngineState.Failed, ex.Message));
        }
    }

    public async Task StopAsync()
    {
        // The recognizer is only cancelled here, not disposed; DisposeAsync releases it.
        if (_recognizer != null)
        {
            // Set before CancelAsync so the Completed event raised by the cancel sees it and skips
            // the restart.
            Interlocked.Exchange(ref _userCancelInProgress, 1);

            try
            {
                await _recognizer.ContinuousRecognitionSession.CancelAsync().AsTask().ConfigureAwait(false);
            }
            catch { /* best-effort */ }

            // Brief delay so the ContinuousRecognitionSession can flush partial
            // hypotheses before the recognizer is disposed.
            try { await Task.Delay(100).ConfigureAwait(false); } catch { }
        }

        if (_audioCapture != null)
        {
            try { _audioCapture.Dispose(); } catch { }
            _audioCapture = null;
        }
    }

    public void WriteFrame(byte[] pcm16Mono16k, int byteCount)
    {
        // No-op for WinRT engine. SDK opens its own capture session.
    }

    /// <summary>
    /// Disposes synchronously without cancelling the session; call StopAsync first to suppress
    /// restarts.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        try { _recognizer?.Dispose(); } catch { }
        _recognizer = null;

        if (_audioCapture != null)
        {
            try { _audioCapture.Dispose(); } catch { }
            _audioCapture = null;
        }

        return ValueTask.CompletedTask;
    }
}
