using Velopack;

namespace Lantarix.Bootstrap;

/// <summary>
/// Start-up updater: lets Velopack handle its install hooks, then checks, downloads and applies an
/// update with the status shown on the console.
/// </summary>
public static class Program
{
    public static async Task<int> Main()
    {
        VelopackApp.Build().Run();
        var outcome = await UpdateOrchestrator.RunAsync(new ConsoleStatusSink(), new VelopackUpdateManagerFactory());
        Console.WriteLine($"Outcome: {outcome}");
        // Both outcomes exit 0: ApplyAndExit so the pending apply can run, and Launch because the
        // application it would hand over to is not part of this program.
        return 0;
    }

    private sealed class ConsoleStatusSink : IStatusSink
    {
        public void SetStatus(string text) => Console.WriteLine(text);
        public void SetProgress(int percent) => Console.WriteLine($"{percent}%");
        public void SetIndeterminate() => Console.WriteLine("…");
        public void SetVersion(string version) => Console.WriteLine($"Version {version}");
    }
}
