/*
 * Decides at startup whether to launch the app directly or to download and apply an update first,
 * and reports each stage to a splash sink. RunAsync returns Launch when updates are skipped by
 * environment variable, when install markers are missing, when the manager cannot be created or is
 * not installed, when no update is found, or when a step fails or is cancelled. Otherwise it
 * composes the channel feed URL, checks for an update, makes up to three download attempts with
 * backoff, hands off to the update manager and returns ApplyAndExit. Download and apply failures
 * write a marker file. Check failures also post a background diagnostic report, as those two do.
 */
using Lantarix.Bootstrap.Resources;
using Velopack;

namespace Lantarix.Bootstrap;

/// <summary>
/// Receives stage updates from RunAsync. SetProgress gets the percentages reported by the download
/// callback, and SetIndeterminate is called before each retry.
/// </summary>
public interface IStatusSink
{
    void SetStatus(string text);
    void SetProgress(int percent);
    void SetIndeterminate();
    void SetVersion(string version);
}

/// <summary>
/// ApplyAndExit is returned only after the apply hand-off completed without an exception; every
/// other path yields Launch.
/// </summary>
public enum OrchestratorOutcome
{
    Launch,
    ApplyAndExit,
}

/// <summary>
/// Narrows the update manager to the calls RunAsync makes; VelopackUpdateManagerWrapper implements
/// it over Velopack.
/// </summary>
public interface IUpdateManagerWrapper
{
    bool IsInstalled { get; }
    string CurrentVersion { get; }
    Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default);
    Task DownloadUpdatesAsync(UpdateInfo updates, Action<int> progress, CancellationToken ct = default);
    Task WaitExitThenApplyUpdatesAsync(UpdateInfo updates, bool silent, bool restart, string[] restartArgs);
}

/// <summary>
/// RunAsync treats any exception thrown by Create as a reason to skip updating and launch.
/// </summary>
public interface IUpdateManagerFactory
{
    IUpdateManagerWrapper Create(string feedUrl, string channel);
}

public static class UpdateOrchestrator
{
    public const string DefaultFeedUrl = "https://releases.example/";
    /// <summary>
    /// Updating is skipped only when this variable is exactly "1".
    /// </summary>
    public const string SkipEnvVar = "LANTARIX_SKIP_UPDATE";
    /// <summary>
    /// When this variable is set and not blank, it replaces DefaultFeedUrl as the feed base before
    /// the channel is appended.
    /// </summary>
    public const string FeedEnvVar = "LANTARIX_FEED";
    public const int MaxDownloadAttempts = 3;

    /// <summary>
    /// When set, its result replaces the on-disk marker check in IsInstalledLayout.
    /// </summary>
    internal static Func<bool>? InstalledLayoutOverride;

    internal static bool IsInstalledLayout()
        => InstalledLayoutOverride?.Invoke()
            ?? HasInstalledMarkers(AppContext.BaseDirectory, File.Exists);

    /// <summary>
    /// The layout counts as installed if sq.version sits in the base directory or Update.exe sits
    /// one directory above it. The existence check is passed in as fileExists.
    /// </summary>
    internal static bool HasInstalledMarkers(string baseDir, Func<string, bool> fileExists)
        => fileExists(Path.Combine(baseDir, "sq.version"))
            || fileExists(Path.Combine(baseDir, "..", "Update.exe"));

    public static string ComposeFeedUrl(string baseUrl, string channel)
    {
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = DefaultFeedUrl;
        }
        var trimmed = baseUrl.TrimEnd('/');
        if (trimmed.EndsWith("/stable", StringComparison.OrdinalIgnoreCase) ||
            trimmed.EndsWith("/beta", StringComparison.OrdinalIgnoreCase) ||
            baseUrl.StartsWith("file:", StringComparison.OrdinalIgnoreCase) ||
            Path.IsPathRooted(baseUrl))
        {
            return baseUrl;
        }
        return trimmed + "/" + channel + "/";
    }

    public static async Task<OrchestratorOutcome> RunAsync(
        IStatusSink splash,
        IUpdateManagerFactory factory,
        CancellationToken ct = default)
    {
        // Each early exit shows the starting text briefly, then launches without touching the
        // update manager.
        if (Environment.GetEnvironmentVariable(SkipEnvVar) == "1")
        {
            splash.SetStatus(Strings.SplashStarting);
            await Task.Delay(200, ct);
            return OrchestratorOutcome.Launch;
        }

        if (!IsInstalledLayout())
        {
            splash.SetStatus(Strings.SplashStarting);
            await Task.Delay(200, ct);
            return OrchestratorOutcome.Launch;
        }

        // The channel comes from settings and goes both into the feed path and into the manager's
        // explicit channel.
        var channel = SettingsReader.ReadChannel();
        var baseUrl = Environment.GetEnvironmentVariable(FeedEnvVar);
        if (string.IsNullOrWhiteSpace(baseUrl))
        {
            baseUrl = DefaultFeedUrl;
        }

        IUpdateManagerWrapper mgr;
        // If composing the URL or constructing the manager throws, the app launches without
        // checking for updates.
        try
        {
            var feedUrl = ComposeFeedUrl(baseUrl, channel);
            mgr = factory.Create(feedUrl, channel);
        }
        catch (Exception)
        {
            splash.SetStatus(Strings.SplashStarting);
            await Task.Delay(200, ct);
            return OrchestratorOutcome.Launch;
        }

        // The version is shown before the installed check; the wrapper reports "0.0.0" when the
        // manager has no current version.
        splash.SetVersion(mgr.CurrentVersion);

        if (!mgr.IsInstalled)
        {
            splash.SetStatus(Strings.SplashStarting);
            await Task.Delay(200, ct);
            return OrchestratorOutcome.Launch;
        }

        splash.SetStatus(Strings.SplashCheckingForUpdates);

        UpdateInfo? updates;
        try
        {
            // A null result means no newer release is on the feed.
            updates = await mgr.CheckForUpdatesAsync(ct);
        }
        catch (OperationCanceledException)
        {
            BootstrapLog.Warn("check_canceled");
            return OrchestratorOutcome.Launch;
        }
        catch (Exception ex)
        {
            splash.SetStatus(Strings.SplashUpdateUnavailable);
            try
            {
                await Task.Delay(2000, ct);
            }
            catch (OperationCanceledException)
            {
            }
            _ = TryPostDiagnosticAsync("check_failed", ex, mgr, null, channel, ct);
            return OrchestratorOutcome.Launch;
        }

        if (updates is null)
        {
            splash.SetStatus(Strings.SplashUpToDate);
            await Task.Delay(400, ct);
            return OrchestratorOutcome.Launch;
        }

        // Captured once for the status text, the failure marker and the diagnostic report.
        var target = updates.TargetFullRelease.Version.ToString();
        // The target version is filled into the downloading text.
        splash.SetStatus(string.Format(Strings.SplashDownloading, target));
        splash.SetProgress(0);

        Exception? lastError = null;
        // Backoff is 2^attempt × 500 ms: a failed attempt 1 waits 1000 ms, a failed attempt 2
        // waits 2000 ms, and attempt 3 has no wait after it.
        for (var attempt = 1; attempt <= MaxDownloadAttempts; attempt++)
        {
            if (attempt > 1)
            {
                // The bar turns indeterminate for a retry until the download callback reports
                // percentages again.
                splash.SetIndeterminate();
                splash.SetStatus(string.Format(Strings.SplashRetrying, attempt, MaxDownloadAttempts));
            }
            try
            {
                await mgr.DownloadUpdatesAsync(updates, pct => splash.SetProgress(pct), ct);
                // Clearing lastError on success lets the check after the loop tell a late success
                // from three failures.
                lastError = null;
                break;
            }
            catch (OperationCanceledException)
            {
                BootstrapLog.Warn("download_canceled");
                return OrchestratorOutcome.Launch;
            }
            catch (Exception ex)
            {
                lastError = ex;
                if (attempt < MaxDownloadAttempts)
                {
                    var delay = (int)(Math.Pow(2, attempt) * 500);
                    try
                    {
                        await Task.Delay(delay, ct);
                    }
                    catch (OperationCanceledException)
                    {
                        BootstrapLog.Warn("download_backoff_canceled");
                        return OrchestratorOutcome.Launch;
                    }
                }
            }
        }

        // Only the last attempt's exception is kept, so the marker and the report describe the
        // final failure.
        if (lastError is not null)
        {
            splash.SetStatus(Strings.SplashUpdateUnavailable);
            MarkerFileWriter.WriteApplyFailure(new ApplyFailureMarker(
                Reason: "download_failed",
                PreviousVersion: mgr.CurrentVersion,
                AttemptedVersion: target,
                Channel: channel,
                Message: lastError.Message,
                TimestampUtc: DateTimeOffset.UtcNow));

            _ = TryPostDiagnosticAsync("download_failed", lastError, mgr, target, channel, ct);

            await Task.Delay(2000, ct);
            return OrchestratorOutcome.Launch;
        }

        splash.SetStatus(Strings.SplashApplying);

        try
        {
            // The updater is asked to apply silently and restart the app, passing the given flag
            // to the restarted process.
            await mgr.WaitExitThenApplyUpdatesAsync(
                updates,
                silent: true,
                restart: true,
                restartArgs: ["--veloapp-restarted-after-update"]);
        }
        catch (OperationCanceledException)
        {
            BootstrapLog.Warn("apply_canceled");
            splash.SetStatus(Strings.SplashCancelled);
            return OrchestratorOutcome.Launch;
        }
        catch (Exception ex)
        {
            // An apply failure records the same fields as a download failure, under the reason
            // "apply_failed".
            MarkerFileWriter.WriteApplyFailure(new ApplyFailureMarker(
                Reason: "apply_failed",
                PreviousVersion: mgr.CurrentVersion,
                AttemptedVersion: target,
                Channel: channel,
                Message: ex.Message,
                TimestampUtc: DateTimeOffset.UtcNow));

            _ = TryPostDiagnosticAsync("apply_failed", ex, mgr, target, channel, ct);

            splash.SetStatus(Strings.SplashUpdateUnavailable);
            try
            {
                await Task.Delay(2000, ct);
            }
            catch (OperationCanceledException)
            {
            }
            return OrchestratorOutcome.Launch;
        }

        // ApplyAndExit tells the caller to exit the process so that the waiting update can be
        // applied.
        splash.SetStatus(Strings.SplashRestarting);
        await Task.Delay(300, ct);
        return OrchestratorOutcome.ApplyAndExit;
    }

    /// <summary>
    /// Runs on the thread pool and catches every exception, so the discarded task never faults. The
    /// payload carries the exception's type name, for example "HttpRequestException", and not its
    /// message.
    /// </summary>
    private static Task TryPostDiagnosticAsync(
        string category,
        Exception ex,
        IUpdateManagerWrapper mgr,
        string? targetVersion,
        string channel,
        CancellationToken ct)
    {
        // The token is passed to Task.Run as well as to the post, so a token already cancelled
        // stops the report before it starts.
        return Task.Run(async () =>
        {
            try
            {
                var payload = new UpdateFailurePayload(
                    InstallId: SettingsReader.ReadInstallId(),
                    CurrentVersion: mgr.CurrentVersion,
                    TargetVersion: targetVersion,
                    Channel: channel,
                    ErrorCategory: category,
                    ErrorCode: ex.GetType().Name,
                    OsVersion: Environment.OSVersion.VersionString,
                    TimestampUtc: DateTimeOffset.UtcNow);
                var backendBaseUrl = AppConfigReader.ReadBackendBaseUrl();
                await DiagnosticsPoster.PostAsync(payload, backendBaseUrl, ct);
            }
            catch (Exception diagEx)
            {
                BootstrapLog.Warn("diagnostics_fire_and_forget", diagEx);
            }
        }, ct);
    }
}

public sealed class VelopackUpdateManagerFactory : IUpdateManagerFactory
{
    public IUpdateManagerWrapper Create(string feedUrl, string channel)
    {
        // AllowVersionDowngrade lets a release older than the installed one be offered, for
        // example after a channel switch. ExplicitChannel makes the manager use the channel from
        // settings.
        var options = new UpdateOptions
        {
            ExplicitChannel = channel,
            AllowVersionDowngrade = true,
        };
        return new VelopackUpdateManagerWrapper(new UpdateManager(feedUrl, options));
    }
}

public sealed class VelopackUpdateManagerWrapper : IUpdateManagerWrapper
{
    private readonly UpdateManager _mgr;
    public VelopackUpdateManagerWrapper(UpdateManager mgr) => _mgr = mgr;
    public bool IsInstalled => _mgr.IsInstalled;
    public string CurrentVersion => _mgr.CurrentVersion?.ToString() ?? "0.0.0";
    public Task<UpdateInfo?> CheckForUpdatesAsync(CancellationToken ct = default)
    {
        // The token is checked only before the call starts, because Velopack's check is not given
        // it.
        ct.ThrowIfCancellationRequested();
        return _mgr.CheckForUpdatesAsync();
    }
    public Task DownloadUpdatesAsync(UpdateInfo updates, Action<int> progress, CancellationToken ct = default)
        => _mgr.DownloadUpdatesAsync(updates, progress, ct);
    /// <summary>
    /// Velopack's apply call is synchronous, so it runs inside Task.Run to be awaitable, and it
    /// applies the update's full target release.
    /// </summary>
    public Task WaitExitThenApplyUpdatesAsync(UpdateInfo updates, bool silent, bool restart, string[] restartArgs)
        => Task.Run(() => _mgr.WaitExitThenApplyUpdates(updates.TargetFullRelease, silent, restart, restartArgs));
}
