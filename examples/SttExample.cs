using TikOverlay.Stt.WinRt;

namespace Examples;

/// <summary>
/// Part 002 as the subtitle host loads it: starts the engine, prints what it recognizes and
/// publishes, and stops it after the given seconds or on Ctrl+C.
/// </summary>
internal static class SttExample
{
    public static async Task<int> RunAsync(string[] args)
    {
        if (args.Length is not (2 or 3) || !int.TryParse(args[1], out var seconds))
        {
            Console.Error.WriteLine("usage: stt <language> <seconds> [mic-id]");
            return 1;
        }

        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
        Console.CancelKeyPress += (_, e) =>
        {
            e.Cancel = true;
            stop.Cancel();
        };

        await using var engine = new WinRtSpeechEngine(args[0], args.Length == 3 ? args[2] : null,
            status => Console.WriteLine($"status: {status.State} {status.Message}"));
        engine.OnPartial += text => Console.WriteLine($"partial: {text}");
        engine.OnFinal += (text, language) => Console.WriteLine($"final [{language}]: {text}");

        await engine.StartAsync(stop.Token);
        try
        {
            await Task.Delay(Timeout.Infinite, stop.Token);
        }
        catch (OperationCanceledException)
        {
        }

        await engine.StopAsync();
        return 0;
    }
}
