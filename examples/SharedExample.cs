/*
 * Parses five or six arguments, then runs three independent demonstrations of part 003 in order.
 * It prints the chunk count and each chunk's expected length for the given byte size, then
 * extracts a guess from the chat line using the given prefix or the default one. Last, it reports
 * whether a Splash round built from the three numbers is valid, next to the values it snaps to.
 */
using TikOverlay.Shared.Files;
using TikOverlay.Shared.Games;

namespace Examples;

/// <summary>
/// Part 003 as a client uses it: the upload plan of a file size, the guess in a chat line, and
/// a Splash round built from given numbers.
/// </summary>
internal static class SharedExample
{
    public static int Run(string[] args)
    {
        // Any argument count other than five or six, or a size or round number that does not
        // parse, prints the usage and returns 1. The chat line and the prefix are taken as given.
        if (args.Length is not (5 or 6)
            || !long.TryParse(args[0], out var sizeBytes)
            || !int.TryParse(args[2], out var baseMeters)
            || !int.TryParse(args[3], out var extensionMeters)
            || !int.TryParse(args[4], out var bathersSeconds))
        {
            Console.Error.WriteLine("usage: shared <size-bytes> <chat-line> <base-m> <extension-m> <bathers-s> [prefix]");
            return 1;
        }

        // An ArgumentOutOfRangeException from the upload plan is only reported, so the guess and
        // Splash lines still print and the run still returns 0.
        try
        {
            var chunkCount = FileUploadProtocol.GetChunkCount(sizeBytes);
            Console.WriteLine($"upload of {sizeBytes} bytes: {chunkCount} chunk(s)");
            for (var index = 0; index < chunkCount; index++)
            {
                Console.WriteLine($"  chunk {index}: {FileUploadProtocol.GetExpectedChunkLength(sizeBytes, index)} bytes");
            }
        }
        catch (ArgumentOutOfRangeException exception)
        {
            Console.WriteLine($"no upload plan: {exception.Message}");
        }

        var prefix = args.Length == 6 ? args[5] : ConTextRoundSettings.Default.Prefix;
        Console.WriteLine(ConTextGuessToken.TryExtract(args[1], prefix, out var guess)
            ? $"guess with prefix '{prefix}': {guess}"
            : $"no guess with prefix '{prefix}'");

        var splash = new SplashRoundSettings
        {
            BaseLengthMeters = baseMeters,
            ExtensionMeters = extensionMeters,
            RandomBathersSeconds = bathersSeconds,
        };
        var snapped = splash.SnapToPresets();
        Console.WriteLine($"splash {baseMeters}/{extensionMeters}/{bathersSeconds} valid: {splash.IsValid()}; "
            + $"snapped: {snapped.BaseLengthMeters}/{snapped.ExtensionMeters}/{snapped.RandomBathersSeconds}");
        return 0;
    }
}
