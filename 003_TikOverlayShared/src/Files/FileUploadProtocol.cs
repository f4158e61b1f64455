/*
 * Upload limits, retry timings and chunk arithmetic shared by both sides of the upload.
 * GetChunkCount splits a size into ChunkSizeBytes pieces, and GetExpectedChunkLength validates an
 * index against that count and gives the chunk's length, with the last chunk carrying the
 * remainder.
 */
namespace TikOverlay.Shared.Files;

public static class FileUploadProtocol
{
    public const long DirectUploadMaxBytes = 95_000_000;
    public const int ChunkSizeBytes = 30_000_000;
    public const int MaxChunkRetries = 2;
    public static TimeSpan SessionInactivityTimeout => TimeSpan.FromMinutes(5);
    public static TimeSpan UploadActivityRefreshInterval => TimeSpan.FromMinutes(1);
    /// <summary>
    /// A six-field cron expression with a leading seconds field: it fires at second 0 of every
    /// third minute.
    /// </summary>
    public const string CleanupSchedule = "0 */3 * * * *";

    /// <summary>
    /// Only retries 1 and 2 are defined, matching MaxChunkRetries; any other number throws.
    /// </summary>
    public static TimeSpan GetChunkRetryDelay(int retryNumber)
        => retryNumber switch
        {
            1 => TimeSpan.FromSeconds(1),
            2 => TimeSpan.FromSeconds(3),
            _ => throw new ArgumentOutOfRangeException(nameof(retryNumber)),
        };

    public static int GetChunkCount(long sizeBytes)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(sizeBytes);
        // Ceiling division in integers: 60,000,000 bytes gives 59,999,999 / 30,000,000 + 1 = 2,
        // while 60,000,001 gives 3. A count beyond int range throws OverflowException.
        return checked((int)((sizeBytes - 1) / ChunkSizeBytes + 1));
    }

    public static int GetExpectedChunkLength(long sizeBytes, int chunkIndex)
    {
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(sizeBytes);
        ArgumentOutOfRangeException.ThrowIfNegative(chunkIndex);

        var chunkCount = GetChunkCount(sizeBytes);

        if (chunkIndex >= chunkCount)
            throw new ArgumentOutOfRangeException(nameof(chunkIndex));

        // For 70,000,000 bytes, indices 0 and 1 are full and index 2 is 70,000,000 - 2 *
        // 30,000,000 = 10,000,000. The long cast keeps the multiply from overflowing int.
        return chunkIndex < chunkCount - 1
            ? ChunkSizeBytes
            : checked((int)(sizeBytes - chunkIndex * (long)ChunkSizeBytes));
    }
}
