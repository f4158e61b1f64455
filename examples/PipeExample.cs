using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using LantaRix.VirtualCamera.Shared.Pipe;
using LantaRixServer.Shared;

namespace Examples;

/// <summary>
/// Part 005's pipe server as the camera service runs it: serves one request line from a client
/// and prints the reply. "status" lists the slots, "ping" answers ok, anything else is an error.
/// </summary>
internal static class PipeExample
{
    public static async Task<int> RunAsync(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: pipe <request-line>");
            return 1;
        }

        var pipeName = $"LantaRixCamera.example.{Environment.ProcessId}";
        using var stop = new CancellationTokenSource();
        var serving = new CameraPipeServer(HandleAsync, pipeName, Console.Error.WriteLine).RunAsync(stop.Token);

        await using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
        {
            await client.ConnectAsync(5000);
            await client.WriteAsync(Encoding.UTF8.GetBytes(args[0] + "\n"));
            using var reader = new StreamReader(client);
            Console.WriteLine(await reader.ReadLineAsync());
        }

        stop.Cancel();
        await serving;
        return 0;
    }

    private static Task<string> HandleAsync(string line, CancellationToken cancellationToken) => Task.FromResult(line switch
    {
        "status" => JsonSerializer.Serialize(
            Enumerable.Range(0, 3).Select(slot => new CameraSlotStatus { Slot = slot }).ToList(), PipeProtocol.Json),
        "ping" => JsonSerializer.Serialize(new CameraPipeResponse { Ok = true }, PipeProtocol.Json),
        _ => throw new InvalidOperationException($"unknown request '{line}'"),
    });
}
