/*
 * Tests for the start-up updater. Each test gets its own data folder that does not exist yet, has
 * the installed-layout check forced to pass, and drives UpdateOrchestrator.RunAsync with a
 * recording status sink and a scripted update manager. Each test sets its own check, download and
 * apply results. The assertions cover the outcome, the ordered status texts, the marker and log
 * written to the data folder, and the report posted to a local HTTP listener. Dispose undoes the
 * static override and the environment variables, because they are process-wide and would otherwise
 * carry into later tests.
 */
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Lantarix.Bootstrap;
using Lantarix.Bootstrap.Resources;
using TikOverlay.Shared.Diagnostics;
using Velopack;

namespace Tests;

public sealed class BootstrapTests : IDisposable
{
    private readonly string _dataHome = Path.Combine(Path.GetTempPath(), "bootstrap-" + Guid.NewGuid().ToString("N"));
    private readonly string _appDirectory;
    private readonly Recorder _sink = new();

    public BootstrapTests()
    {
        // LocalApplicationData follows XDG_DATA_HOME here, so the app's data folder is private to the
        // test; the folder does not exist yet, as on a first run.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataHome);
        _appDirectory = Path.Combine(_dataHome, "Lantarix");
        // Tests start past the installed-layout gate unless they replace this delegate, as the
        // layout test does.
        UpdateOrchestrator.InstalledLayoutOverride = () => true;
    }

    public void Dispose()
    {
        UpdateOrchestrator.InstalledLayoutOverride = null;
        Environment.SetEnvironmentVariable(UpdateOrchestrator.SkipEnvVar, null);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
        if (Directory.Exists(_dataHome))
        {
            Directory.Delete(_dataHome, recursive: true);
        }
    }

    /// <summary>
    /// Turns each sink call into one string, so a test can compare the whole status sequence with a
    /// list: progress becomes "N%", and the indeterminate and version calls become fixed words.
    /// </summary>
    private sealed class Recorder : IStatusSink
    {
        public List<string> Events { get; } = [];
        public void SetStatus(string text) => Events.Add(text);
        public void SetProgress(int percent) => Events.Add($"{percent}%");
        public void SetIndeterminate() => Events.Add("indeterminate");
        public void SetVersion(string version) => Events.Add("version " + version);
    }

    /// <summary>
    /// Reports version 1.0.0 and, by default, an update to 2.0.0. Each download call takes the next
    /// queued entry and throws it when it is an exception; a null entry or an empty queue means
    /// success at 100%.
    /// </summary>
    private sealed class Manager : IUpdateManagerWrapper
    {
        public bool IsInstalled { get; init; } = true;
        public string CurrentVersion => "1.0.0";
        public UpdateInfo? Update { get; init; } = new(new VelopackAsset { Version = SemanticVersion.Parse("2.0.0") }, false);
        public Queue<Exception?> Downloads { get; init; } = [];
        public Exception? ApplyFailure { get; init; }
        public string[]? RestartArgs { get; private set; }

        public Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();
            return Task.FromResult(Update);
        }

        public Task DownloadUpdatesAsync(UpdateInfo updates, Action<int> progress, CancellationToken ct = default)
        {
            if (Downloads.TryDequeue(out var failure) && failure is not null)
            {
                throw failure;
            }

            progress(100);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Keeps the restart arguments so a test can check what the orchestrator passes, then
        /// throws ApplyFailure when one is set.
        /// </summary>
        public Task WaitExitThenApplyUpdatesAsync(UpdateInfo updates, bool silent, bool restart, string[] restartArgs)
        {
            RestartArgs = restartArgs;
            return ApplyFailure is null ? Task.CompletedTask : throw ApplyFailure;
        }
    }

    /// <summary>
    /// Counts Create calls, so a test can tell whether the orchestrator got as far as building a
    /// manager; the feed URL and channel are ignored.
    /// </summary>
    private sealed class Factory(Func<IUpdateManagerWrapper> create) : IUpdateManagerFactory
    {
        public int Created { get; private set; }

        public IUpdateManagerWrapper Create(string feedUrl, string channel)
        {
            Created++;
            return create();
        }
    }

    [Fact]
    public async Task OnlyTheValueOneSkipsTheUpdate()
    {
        // The manager reports itself not installed, so the second run also ends in Launch. Created
        // rising to 1 shows that "true" did not skip, and only "1" did.
        var factory = new Factory(() => new Manager { IsInstalled = false });

        Environment.SetEnvironmentVariable(UpdateOrchestrator.SkipEnvVar, "1");
        Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, factory));
        Assert.Equal(0, factory.Created);

        Environment.SetEnvironmentVariable(UpdateOrchestrator.SkipEnvVar, "true");
        Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, factory));
        Assert.Equal(1, factory.Created);
    }

    [Fact]
    public async Task WithoutAnInstalledLayoutOrAManagerItLaunches()
    {
        // With no installed layout, no manager is built. A factory that throws UriFormatException
        // must still give Launch. Each run records only the starting status, so two SplashStarting
        // entries are expected.
        UpdateOrchestrator.InstalledLayoutOverride = () => false;
        var factory = new Factory(() => new Manager());
        Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, factory));
        Assert.Equal(0, factory.Created);

        UpdateOrchestrator.InstalledLayoutOverride = () => true;
        Assert.Equal(OrchestratorOutcome.Launch,
            await UpdateOrchestrator.RunAsync(_sink, new Factory(() => throw new UriFormatException())));
        Assert.Equal([Strings.SplashStarting, Strings.SplashStarting], _sink.Events);
    }

    [Fact]
    public async Task UpToDateLaunches()
    {
        // A null update means the check found nothing, so the version, checking and up-to-date
        // statuses are the only events.
        Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, new Factory(() => new Manager { Update = null })));
        Assert.Equal(["version 1.0.0", Strings.SplashCheckingForUpdates, Strings.SplashUpToDate], _sink.Events);
    }

    [Fact]
    public async Task DownloadIsRetriedThenAppliedWithTheRestartArgument()
    {
        // The first download throws an HTTP error and the second succeeds. The expected events
        // show an indeterminate step, then SplashRetrying formatted with 2 and 3, before progress
        // reaches 100%.
        var manager = new Manager { Downloads = new([new HttpRequestException("offline"), null]) };

        Assert.Equal(OrchestratorOutcome.ApplyAndExit, await UpdateOrchestrator.RunAsync(_sink, new Factory(() => manager)));
        Assert.Equal(
            [
                "version 1.0.0", Strings.SplashCheckingForUpdates, string.Format(Strings.SplashDownloading, "2.0.0"), "0%",
                "indeterminate", string.Format(Strings.SplashRetrying, 2, 3), "100%", Strings.SplashApplying, Strings.SplashRestarting,
            ],
            _sink.Events);
        Assert.Equal(["--veloapp-restarted-after-update"], manager.RestartArgs!);
    }

    [Fact]
    public async Task FailedDownloadsLeaveAMarkerAndReportTheFailure()
    {
        // A listener on a free loopback port receives the report. The appsettings.json in the
        // output folder is overwritten to point at it and restored in finally, because other tests
        // read the same file.
        using var listener = new HttpListener();
        var port = FreePort();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        var appSettings = Path.Combine(AppContext.BaseDirectory, "appsettings.json");
        var shipped = File.ReadAllText(appSettings);
        File.WriteAllText(appSettings, $"{{\"BackendBaseUrl\":\"http://127.0.0.1:{port}/\"}}");
        try
        {
            // Started before the run so the request is accepted whenever the orchestrator sends
            // it; it is awaited afterwards with a 10-second limit.
            var received = listener.GetContextAsync();
            // Three failures, matching the three attempts in the retry status, exhaust the
            // download, so the marker carries the last exception's message.
            var manager = new Manager { Downloads = new([new IOException("a"), new IOException("b"), new IOException("last")]) };

            Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, new Factory(() => manager)));

            var marker = JsonSerializer.Deserialize<ApplyFailureMarker>(File.ReadAllText(Path.Combine(_appDirectory, "apply-failure.json")))!;
            Assert.Equal(("download_failed", "1.0.0", "2.0.0", "stable", "last"),
                (marker.Reason, marker.PreviousVersion, marker.AttemptedVersion, marker.Channel, marker.Message));

            var context = await received.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal("/api/diagnostics/update-failure", context.Request.Url!.AbsolutePath);
            // Read with web JSON defaults. ErrorCode is expected to be the exception's type name,
            // and ErrorCategory the same reason that the marker carries.
            var report = await JsonSerializer.DeserializeAsync<UpdateFailureDto>(context.Request.InputStream, JsonSerializerOptions.Web);
            context.Response.Close();
            Assert.Equal(("download_failed", "IOException", "1.0.0", "stable"),
                (report!.ErrorCategory, report.ErrorCode, report.CurrentVersion, report.Channel));
            // The run has already stored an install id, and ReadInstallId returns a stored id
            // without making a new one, so the two must match.
            Assert.Equal(SettingsReader.ReadInstallId(), report.InstallId);
        }
        finally
        {
            File.WriteAllText(appSettings, shipped);
        }
    }

    /// <summary>
    /// Binding port 0 lets the operating system choose a free port, which is read back and released
    /// for the HTTP listener.
    /// </summary>
    private static int FreePort()
    {
        using var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        return ((IPEndPoint)probe.LocalEndpoint).Port;
    }

    [Fact]
    public async Task FailedApplyLeavesAMarkerAndLaunches()
    {
        // The download succeeds but the apply throws, so the run falls back to Launch, writes an
        // apply_failed marker with the exception's message, and ends on SplashUpdateUnavailable.
        var manager = new Manager { ApplyFailure = new InvalidOperationException("locked") };

        Assert.Equal(OrchestratorOutcome.Launch, await UpdateOrchestrator.RunAsync(_sink, new Factory(() => manager)));
        var marker = JsonSerializer.Deserialize<ApplyFailureMarker>(File.ReadAllText(Path.Combine(_appDirectory, "apply-failure.json")))!;
        Assert.Equal(("apply_failed", "locked"), (marker.Reason, marker.Message));
        Assert.Equal(Strings.SplashUpdateUnavailable, _sink.Events[^1]);
    }

    [Fact]
    public async Task CancelledCheckLaunchesAndIsLogged()
    {
        // A token that is already cancelled must still give Launch and leave a check_canceled
        // warning in bootstrap.log.
        Assert.Equal(OrchestratorOutcome.Launch,
            await UpdateOrchestrator.RunAsync(_sink, new Factory(() => new Manager()), new CancellationToken(canceled: true)));
        Assert.Contains("WARN check_canceled", File.ReadAllText(Path.Combine(_appDirectory, "bootstrap.log")));
    }

    /// <summary>
    /// An empty base falls back to a default feed with the channel appended. Doubled trailing
    /// slashes collapse before the channel is added. A URL already ending in a channel segment
    /// keeps that segment even for another channel, and a file URL stays unchanged.
    /// </summary>
    [Theory]
    [InlineData("", "stable", "https://releases.example/stable/")]
    [InlineData("https://feed.example//", "beta", "https://feed.example/beta/")]
    [InlineData("https://feed.example/beta/", "stable", "https://feed.example/beta/")]
    [InlineData("file:///srv/feed", "stable", "file:///srv/feed")]
    public void FeedUrlGainsTheChannelUnlessItNamesOne(string baseUrl, string channel, string expected)
        => Assert.Equal(expected, UpdateOrchestrator.ComposeFeedUrl(baseUrl, channel));

    [Fact]
    public void RootedFeedPathsAreKeptAsTheyAre()
    {
        // A rooted local folder is returned exactly as given, with no channel appended.
        var folder = Path.Combine(Path.GetTempPath(), "feed");
        Assert.Equal(folder, UpdateOrchestrator.ComposeFeedUrl(folder, "stable"));
    }

    [Fact]
    public void InstalledMarkersAreSqVersionBesideOrUpdateExeAbove()
    {
        var app = Path.Combine(Path.GetTempPath(), "app");
        // The probe delegate replaces the file-existence check, so these cases need no real files:
        // sq.version in the app folder, or Update.exe in its parent.
        Assert.True(UpdateOrchestrator.HasInstalledMarkers(app, path => path == Path.Combine(app, "sq.version")));
        Assert.True(UpdateOrchestrator.HasInstalledMarkers(app, path => path == Path.Combine(app, "..", "Update.exe")));
        Assert.False(UpdateOrchestrator.HasInstalledMarkers(app, _ => false));
    }

    [Fact]
    public void ChannelDefaultsToStableAndInstallIdIsKept()
    {
        // The first read comes before any settings.json exists and gives the default. Reading beta
        // after ReadInstallId shows that storing the new id kept the Channel already stored.
        Assert.Equal("stable", SettingsReader.ReadChannel());
        Directory.CreateDirectory(_appDirectory);
        File.WriteAllText(Path.Combine(_appDirectory, "settings.json"), "{\"Channel\":\"beta\"}");

        Assert.Equal("beta", SettingsReader.ReadChannel());
        Assert.Equal(SettingsReader.ReadInstallId(), SettingsReader.ReadInstallId());
        Assert.Equal("beta", SettingsReader.ReadChannel());
    }

    [Fact]
    public void EveryStatusTextResolves()
        => Assert.All(typeof(Strings).GetProperties(), property => Assert.False(string.IsNullOrWhiteSpace((string?)property.GetValue(null))));
}
