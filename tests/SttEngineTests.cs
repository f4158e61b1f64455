/*
 * Tests for WinRtSpeechEngine. Each test sets the installed languages through an environment
 * variable and feeds speech lines through Console.In, then starts the engine. Partial, final and
 * status callbacks are collected into queues, and the test polls until the expected counts arrive
 * before it asserts. DisposeAsync stops and disposes the engine, then restores stdin and clears
 * the variable, so each test leaves the shared process state as it found it.
 */
using System.Collections.Concurrent;
using TikOverlay.Services.Subtitles;
using TikOverlay.Stt.WinRt;

namespace Tests;

/// <summary>Runs the engine on the Windows speech stand-in: installed languages from the environment, speech from Console.In.</summary>
public sealed class SttEngineTests : IAsyncLifetime
{
    /// <summary>
    /// The variable is process-wide, so DisposeAsync resets it to null after every test.
    /// </summary>
    private const string LanguagesVariable = "WINDOWS_SPEECH_LANGUAGES";
    /// <summary>
    /// Captured at construction so DisposeAsync can restore the reader that StartAsync replaces.
    /// </summary>
    private readonly TextReader _stdin = Console.In;
    /// <summary>
    /// The queues keep arrival order, which the assertions compare element by element.
    /// </summary>
    private readonly ConcurrentQueue<string> _partials = new();
    private readonly ConcurrentQueue<(string Text, string Language)> _finals = new();
    private readonly ConcurrentQueue<EngineStatus> _statuses = new();
    private WinRtSpeechEngine? _engine;

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        if (_engine is not null)
        {
            await _engine.StopAsync();
            await _engine.DisposeAsync();
        }

        Console.SetIn(_stdin);
        Environment.SetEnvironmentVariable(LanguagesVariable, null);
    }

    private async Task StartAsync(string language, string installed, string speech, string? micDeviceId = null)
    {
        // Both inputs are set before the engine is constructed and started.
        Environment.SetEnvironmentVariable(LanguagesVariable, installed);
        Console.SetIn(new StringReader(speech));
        // Statuses are wired through the constructor, so start failures also land in _statuses.
        _engine = new WinRtSpeechEngine(language, micDeviceId, _statuses.Enqueue);
        _engine.OnPartial += _partials.Enqueue;
        _engine.OnFinal += (text, tag) => _finals.Enqueue((text, tag));
        await _engine.StartAsync(CancellationToken.None);
    }

    private static async Task WaitUntil(Func<bool> condition)
    {
        // Polls every 20 ms for up to 5000 ms and returns silently on timeout, leaving the
        // assertions below to report the failure.
        for (var waited = 0; !condition() && waited < 5000; waited += 20)
        {
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task PartialsAndNonBlankFinalsArriveInTheActiveLanguage()
    {
        // "hello world" gives partials "hello" and "hello world" and one final. The empty and
        // whitespace-only lines give nothing, and "bye" gives one partial and one final.
        await StartAsync("de-DE", "en-US,de-DE", "hello world\n\n   \nbye\n");

        await WaitUntil(() => _finals.Count == 2);

        Assert.Equal(["hello", "hello world", "bye"], _partials);
        Assert.Equal([("hello world", "de-DE"), ("bye", "de-DE")], _finals);
        Assert.Equal([new EngineStatus(EngineState.Running, null)], _statuses);
    }

    [Theory]
    [InlineData("de-DE")]
    [InlineData("not a tag")]
    public async Task MissingLanguageFallsBackToTheFirstInstalled(string requested)
    {
        // Neither requested value is in the semicolon-separated list, so the first entry, fr-FR,
        // tags the final.
        await StartAsync(requested, "fr-FR;en-GB", "bonjour\n");

        await WaitUntil(() => _finals.Count == 1 && _statuses.Count == 2);

        Assert.Equal([("bonjour", "fr-FR")], _finals);
        Assert.Equal(
            [
                new EngineStatus(EngineState.Running, null),
                new EngineStatus(EngineState.FallbackLanguage, $"Requested language '{requested}' not installed; using 'fr-FR'"),
            ],
            _statuses);
    }

    [Fact]
    public async Task StartFailuresAreReportedAsFailed()
    {
        await StartAsync("en-US", "en-US", "", "usb-mic");
        // Both starts share one status queue, so the two failures appear in call order.
        await StartAsync("en-US", ",", "");

        Assert.Equal(
            [
                new EngineStatus(EngineState.Failed, "Audio capture device 'usb-mic' was not found."),
                new EngineStatus(EngineState.Failed, "No speech recognition language is installed."),
            ],
            _statuses);
    }

    [Fact]
    public async Task StoppedEngineDoesNotRestart()
    {
        // Input ends at once, so the session completes and the engine waits to restart it.
        await StartAsync("en-US", "en-US", "");
        await Task.Delay(100);

        await _engine!.StopAsync();
        // New input after the stop must not reach the engine within the 1000 ms wait.
        Console.SetIn(new StringReader("after stop\n"));
        await Task.Delay(1000);

        Assert.Empty(_finals);
    }

    [Fact]
    public void ProbeListsTheInstalledLanguages()
    {
        Environment.SetEnvironmentVariable(LanguagesVariable, "en-US, de-DE");

        // The spaces around the comma do not appear in the listed tags.
        Assert.Equal(["en-US", "de-DE"], InstalledLanguageProbe.List());
    }
}
