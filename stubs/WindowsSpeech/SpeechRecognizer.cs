// Stand-in for Windows.Media.SpeechRecognition, so part 002 builds and runs off Windows: the
// installed languages are the tags in WINDOWS_SPEECH_LANGUAGES (en-US when unset), and each line of
// standard input is one spoken phrase.
using System.Runtime.InteropServices;
using Windows.Globalization;

namespace Windows.Media.SpeechRecognition;

public enum SpeechRecognitionScenario { Dictation }

/// <summary>
/// This stub has only two statuses, so a session never completes with the timeout or audio-quality
/// statuses that the Windows recognizer can report.
/// </summary>
public enum SpeechRecognitionResultStatus { Success, UserCanceled }

public enum SpeechRecognizerState { Idle, Capturing }

public sealed record SpeechRecognitionTopicConstraint(SpeechRecognitionScenario Scenario, string TopicHint);

public sealed record SpeechRecognitionCompilationResult(SpeechRecognitionResultStatus Status);

public sealed record SpeechRecognitionResult(string Text);

public sealed record SpeechRecognitionHypothesisGeneratedEventArgs(SpeechRecognitionResult Hypothesis);

public sealed record SpeechContinuousRecognitionResultGeneratedEventArgs(SpeechRecognitionResult Result);

public sealed record SpeechContinuousRecognitionCompletedEventArgs(SpeechRecognitionResultStatus Status);

/// <summary>
/// This stub stores these values but never reads them; on Windows, they end recognition after
/// silence or babble.
/// </summary>
public sealed class SpeechRecognizerTimeouts
{
    public TimeSpan InitialSilenceTimeout { get; set; }
    public TimeSpan EndSilenceTimeout { get; set; }
    public TimeSpan BabbleTimeout { get; set; }
}

public static class AsyncActionExtensions
{
    public static Task AsTask(this Task action) => action;
}

public sealed class SpeechRecognizer : IDisposable
{
    private const string LanguagesVariable = "WINDOWS_SPEECH_LANGUAGES";

    /// <summary>Takes the first installed language.</summary>
    public SpeechRecognizer() : this(SupportedTopicLanguages.FirstOrDefault()
        ?? throw new COMException("No speech recognition language is installed."))
    {
    }

    /// <summary>Throws COMException for a language that is not installed.</summary>
    public SpeechRecognizer(Language language)
    {
        if (!SupportedTopicLanguages.Any(installed => string.Equals(installed.LanguageTag, language.LanguageTag, StringComparison.OrdinalIgnoreCase)))
        {
            throw new COMException($"Speech recognition language '{language.LanguageTag}' is not installed.");
        }

        CurrentLanguage = language;
        ContinuousRecognitionSession = new SpeechContinuousRecognitionSession(this);
    }

    public static IReadOnlyList<Language> SupportedTopicLanguages
        => (Environment.GetEnvironmentVariable(LanguagesVariable) ?? "en-US")
            .Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries)
            .Select(tag => new Language(tag))
            .ToList();

    public event EventHandler<SpeechRecognitionHypothesisGeneratedEventArgs>? HypothesisGenerated;

    public Language CurrentLanguage { get; }
    public IList<SpeechRecognitionTopicConstraint> Constraints { get; } = new List<SpeechRecognitionTopicConstraint>();
    public SpeechRecognizerTimeouts Timeouts { get; } = new();
    public SpeechContinuousRecognitionSession ContinuousRecognitionSession { get; }
    public SpeechRecognizerState State { get; internal set; }

    /// <summary>
    /// This stub always reports Success whatever the constraints hold, while the Windows recognizer
    /// can report a failed compilation, such as an unsupported topic language.
    /// </summary>
    public Task<SpeechRecognitionCompilationResult> CompileConstraintsAsync()
        => Task.FromResult(new SpeechRecognitionCompilationResult(SpeechRecognitionResultStatus.Success));

    public void Dispose() => ContinuousRecognitionSession.CancelAsync();

    internal void RaiseHypothesis(string text)
        => HypothesisGenerated?.Invoke(this, new SpeechRecognitionHypothesisGeneratedEventArgs(new SpeechRecognitionResult(text)));
}

/// <summary>
/// Once started, hears each line of standard input as a phrase: a hypothesis for each growing
/// prefix of its words, then the whole line as a result. The end of input completes the session.
/// </summary>
public sealed class SpeechContinuousRecognitionSession(SpeechRecognizer recognizer)
{
    private readonly object _gate = new();
    private CancellationTokenSource? _listening;

    public event EventHandler<SpeechContinuousRecognitionResultGeneratedEventArgs>? ResultGenerated;
    public event EventHandler<SpeechContinuousRecognitionCompletedEventArgs>? Completed;

    public Task StartAsync()
    {
        var listening = new CancellationTokenSource();
        lock (_gate)
        {
            if (_listening is not null)
            {
                throw new InvalidOperationException("The recognition session is already started.");
            }

            _listening = listening;
            recognizer.State = SpeechRecognizerState.Capturing;
        }

        _ = Task.Run(() => Listen(listening));
        return Task.CompletedTask;
    }

    /// <summary>Stops hearing input and completes the session as cancelled by the user.</summary>
    public Task CancelAsync()
    {
        if (End(null) is { } listening)
        {
            listening.Cancel();
            Completed?.Invoke(this, new SpeechContinuousRecognitionCompletedEventArgs(SpeechRecognitionResultStatus.UserCanceled));
        }

        return Task.CompletedTask;
    }

    private void Listen(CancellationTokenSource listening)
    {
        while (Console.In.ReadLine() is { } line)
        {
            if (listening.IsCancellationRequested)
            {
                return;
            }

            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var count = 1; count <= words.Length; count++)
            {
                recognizer.RaiseHypothesis(string.Join(' ', words[..count]));
            }

            ResultGenerated?.Invoke(this, new SpeechContinuousRecognitionResultGeneratedEventArgs(new SpeechRecognitionResult(line)));
        }

        if (End(listening) is not null)
        {
            Completed?.Invoke(this, new SpeechContinuousRecognitionCompletedEventArgs(SpeechRecognitionResultStatus.Success));
        }
    }

    /// <summary>Ends the running session (only <paramref name="expected"/>, when given) and returns it.</summary>
    private CancellationTokenSource? End(CancellationTokenSource? expected)
    {
        lock (_gate)
        {
            var listening = _listening;
            if (listening is null || (expected is not null && listening != expected))
            {
                return null;
            }

            _listening = null;
            recognizer.State = SpeechRecognizerState.Idle;
            return listening;
        }
    }
}
