/*
 * Runs a named-pipe server that answers one request per connection. Each pass of the loop creates
 * a single-instance pipe that only the current user can open, then waits for a client. It reads
 * one newline-terminated line of at most 4096 bytes, passes it to the handler, writes the
 * handler's reply as one line, and then disposes the pipe. If the pipe cannot be created, the
 * server retries after the retry delay and logs the failure only once until it recovers. Handler
 * exceptions and oversized lines become JSON error replies, other faults are swallowed, and
 * cancellation ends the loop.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using LantaRixServer.Shared;

namespace LantaRix.VirtualCamera.Shared.Pipe;

public sealed class CameraPipeServer
{
    private static readonly TimeSpan DefaultRetryDelay = TimeSpan.FromSeconds(1);
    private readonly Func<string, CancellationToken, Task<string>> _handler;
    private readonly string _pipeName;
    private readonly Action<string>? _log;
    private readonly TimeSpan _retryDelay;
    /// <summary>
    /// Set on the first failed pipe creation so later failures stay silent; it is cleared, and
    /// recovery is logged once, when creation succeeds again.
    /// </summary>
    private bool _bindFailureLogged;

    public CameraPipeServer(
        Func<string, CancellationToken, Task<string>> handler,
        string pipeName = "LantaRixCamera.v2",
        Action<string>? log = null,
        TimeSpan? retryDelay = null)
    {
        ArgumentNullException.ThrowIfNull(handler);
        ArgumentException.ThrowIfNullOrEmpty(pipeName);
        _handler = handler;
        _pipeName = pipeName;
        _log = log;
        _retryDelay = retryDelay ?? DefaultRetryDelay;
    }

    public async Task RunAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            NamedPipeServerStream? server;
            try
            {
                // Allowing one server instance and using CurrentUserOnly means a single client at
                // a time, and that client must run as the same user.
                server = new NamedPipeServerStream(
                    _pipeName,
                    PipeDirection.InOut,
                    1,
                    PipeTransmissionMode.Byte,
                    PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
            } catch (Exception ex) {
                if (!_bindFailureLogged) {
                    _bindFailureLogged = true;
                    _log?.Invoke("PIPE_BIND_FAILED " + ex.Message);
                }
                try {
                    await Task.Delay(_retryDelay, cancellationToken).ConfigureAwait(false);
                } catch (OperationCanceledException) {
                    break;
                }
                continue;
            }

            if (_bindFailureLogged) {
                _bindFailureLogged = false;
                _log?.Invoke("PIPE_BIND_RECOVERED");
            }

            // Disposing the pipe at the end of each pass closes that client's connection; the next
            // client gets a fresh instance.
            await using (server.ConfigureAwait(false))
            {
                try
                {
                    await server.WaitForConnectionAsync(cancellationToken).ConfigureAwait(false);
                    var request = await ReadBoundedLineAsync(server, cancellationToken).ConfigureAwait(false);
                    string response;
                    // The client closed without sending a byte, so no reply is written, and
                    // continue skips the retry delay.
                    if (request.Status == LineReadStatus.Closed) { continue; }
                    if (request.Status == LineReadStatus.TooLong) { response = ErrorLine("line too long"); }
                    else {
                        try
                        {
                            // The handler and the reply write get CancellationToken.None, so
                            // shutdown does not interrupt a request that has already been read.
                            response = await _handler(request.Line, CancellationToken.None).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            response = ErrorLine(ex.Message);
                        }
                    }
                    await WriteLineAsync(server, response, CancellationToken.None).ConfigureAwait(false);
                    // Blocks until the client has read the reply, so disposing the pipe right
                    // after does not cut it off; this call exists only on Windows.
                    if (OperatingSystem.IsWindows()) { server.WaitForPipeDrain(); }
                    // A served request loops straight to a new pipe without waiting for the retry
                    // delay.
                    continue;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch
                {
                    // A faulted or dropped client must not kill the listen loop.
                }
            }

            // Reached only after an unexpected fault; the pause keeps a failing client or pipe
            // from spinning the loop.
            try {
                await Task.Delay(_retryDelay, cancellationToken).ConfigureAwait(false);
            } catch (OperationCanceledException) {
                break;
            }
        }
    }

    /// <summary>
    /// Serializes a failure reply with Ok false and the given Error text, using the shared
    /// PipeProtocol.Json options.
    /// </summary>
    internal static string ErrorLine(string error) =>
        JsonSerializer.Serialize(new CameraPipeResponse { Ok = false, Error = error }, PipeProtocol.Json);

    private static async Task WriteLineAsync(Stream stream, string line, CancellationToken cancellationToken)
    {
        // The trailing newline frames the reply as a single line for the client.
        var bytes = Encoding.UTF8.GetBytes(line + "\n");
        await stream.WriteAsync(bytes, cancellationToken).ConfigureAwait(false);
        await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
    }

    // Reads one line without buffered-reader read-ahead. StreamReader pulls as
    // much as the stream will give — the entire client request when the stream
    // already holds it — and would swallow the pipelined request along with it.
    private static async Task<LineRead> ReadBoundedLineAsync(Stream stream, CancellationToken cancellationToken)
    {
        // Capacity caps a line at 4096 bytes; a 4097th byte that is not CR or LF makes the read
        // return TooLong.
        var line = new byte[4096];
        var one = new byte[1];
        var used = 0;
        while (true)
        {
            if (await stream.ReadAsync(one, 0, 1, cancellationToken).ConfigureAwait(false) == 0)
            {
                // End of stream after some bytes still counts as a complete line; end of stream
                // with nothing read means the client closed.
                return used == 0 ? new LineRead(LineReadStatus.Closed, "") : new LineRead(LineReadStatus.Ok, Encoding.UTF8.GetString(line, 0, used));
            }
            if (one[0] == (byte)'\n') { return new LineRead(LineReadStatus.Ok, Encoding.UTF8.GetString(line, 0, used)); }
            // Carriage returns are dropped wherever they appear and do not count toward the cap,
            // so CRLF endings work too.
            if (one[0] == (byte)'\r') { continue; }
            if (used == line.Length) { return new LineRead(LineReadStatus.TooLong, ""); }
            // Bytes are collected raw and decoded only once the line ends, so a multibyte UTF-8
            // character is never split.
            line[used++] = one[0];
        }
    }

    private enum LineReadStatus { Ok, Closed, TooLong }
    private readonly record struct LineRead(LineReadStatus Status, string Line);
}
