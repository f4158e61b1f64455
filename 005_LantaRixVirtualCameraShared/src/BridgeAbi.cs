/*
 * Fixes the byte layout of one shared mapping: a 512-byte control header, then three video buffers
 * that each start with a 128-byte header, then sixteen audio units that each start with a 64-byte
 * header, packed back to back. All sizes and offsets are constants, so every reader and writer of
 * the mapping must be built with the same values. The two offset tables list the header fields
 * accessed atomically, grouped by width.
 */
namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// The fixed mapping layout the service writes and the filter reads. One named mapping holds the
/// header, three video buffers, and sixteen audio units.
/// </summary>
internal static class BridgeAbi
{
    public const uint Magic = 0x4356504C;
    public const ushort Version = 2;

    /// <summary>
    /// Worked total: the video stride is 128 + 67108864 = 67108992, three of those plus the
    /// 512-byte header give 201327488, and sixteen 1984-byte audio units add 31744 to reach
    /// 201359232. Changing a size constant without recomputing this literal leaves it wrong.
    /// </summary>
    public const int MappingBytes = 201359232;      // header + 3 video + 16 audio

    public const int HeaderBytes = 512;

    public const int VideoBufferCount = 3;
    public const int MaxVideoPixels = 4096 * 4096;
    /// <summary>
    /// 64 MiB equals MaxVideoPixels (16777216) times 4, room for four bytes per pixel at the
    /// largest pixel count.
    /// </summary>
    public const int VideoBufferCapacityBytes = 64 * 1024 * 1024;
    public const int VideoHeaderBytes = 128;
    public const int VideoBufferStride = VideoHeaderBytes + VideoBufferCapacityBytes;
    /// <summary>
    /// Buffers start at 512, 67109504 and 134218496.
    /// </summary>
    public static readonly int[] VideoBufferBases = { HeaderBytes, HeaderBytes + VideoBufferStride, HeaderBytes + VideoBufferStride * 2 };

    public const int AudioUnitCount = 16;
    /// <summary>
    /// 480 frames at 48000 Hz is 10 ms per unit, and the payload is 480 × 2 channels × 2 bytes =
    /// 1920 bytes.
    /// </summary>
    public const int AudioFramesPerUnit = 480;
    public const int AudioChannels = 2;
    public const int AudioSampleRate = 48000;
    public const int AudioBitsPerSample = 16;
    public const int AudioPayloadBytes = AudioFramesPerUnit * AudioChannels * (AudioBitsPerSample / 8);
    public const int AudioHeaderBytes = 64;
    public const int AudioUnitStride = AudioHeaderBytes + AudioPayloadBytes;
    public const int AudioBase = HeaderBytes + VideoBufferStride * VideoBufferCount;
    /// <summary>
    /// Index 0 gives AudioBase (201327488) and index 15 gives 201357248, whose unit ends exactly at
    /// MappingBytes; any other index throws rather than yielding an offset outside the mapping.
    /// </summary>
    public static int AudioUnitBase(int index)
    {
        if (index is < 0 or >= AudioUnitCount) throw new ArgumentOutOfRangeException(nameof(index));
        return checked(AudioBase + index * AudioUnitStride);
    }

    public const int MinCanvasPx = 16;
    public const int MaxCanvasPx = 4096;
    public const int ProducerStaleMillis = 500;
    public const int DefaultCanvasWidth = 1920;
    public const int DefaultCanvasHeight = 1080;
    public const int DefaultFps = 60;

    // Atomic u32/u64 locations — per-field so the full natural-alignment audit can name each one.
    public const int MagicOffset = 0;               // u32, read-only constant
    public const int WidthOffset = 48;              // u32, active canvas width
    public const int HeightOffset = 52;             // u32, active canvas height
    public const int StrideOffset = 56;             // u32, active stride
    public const int FpsOffset = 60;                // u32, capture fps
    public const int ResolutionGenerationOffset = 64; // u64
    public const int ProducerHeartbeatQpcOffset = 160;
    public const int VideoPublicationWordOffset = 96; // u64
    public const int AudioWriteFrameOffset = 104;   // u64
    public const int AudioFloorFrameOffset = 112;   // u64
    public const int AudioReadFrameOffset = 120;    // u64
    public const int SourceDropCountOffset = 128;   // u64
    public const int ProducerOverrunCountOffset = 136; // u64
    public const int TornReadCountOffset = 144;     // u64
    public const int FilterUnderrunCountOffset = 152; // u64
    public const int ProducerActiveOffset = 168;    // u32
    public const int ConsumerFpsOffset = 172;       // u32
    public const int ConsumerActiveOffset = 176;    // u32
    public const int ConsumerWidthOffset = 180;     // u32
    public const int ConsumerHeightOffset = 184;    // u32
    public const int ReservedAfterConsumerStateOffset = 188;
    /// <summary>
    /// Three 32-byte slots fill bytes 256 through 351, so the reserved area resumes at 352; only
    /// each slot's first eight bytes are listed in Atomic64Offsets.
    /// </summary>
    public const int ResizeTransitionBase = 256;
    public const int ResizeTransitionBytes = 32;
    public const int ResizeTransitionCount = 3;
    public const int ReservedAfterTransitionsOffset = 352;

    /// <summary>
    /// Every entry is a multiple of 8, as the 64-bit alignment check in BridgeAtomics requires.
    /// </summary>
    public static readonly int[] Atomic64Offsets =
    {
        ResolutionGenerationOffset,
        VideoPublicationWordOffset,
        AudioWriteFrameOffset,
        AudioFloorFrameOffset,
        AudioReadFrameOffset,
        SourceDropCountOffset,
        ProducerOverrunCountOffset,
        TornReadCountOffset,
        FilterUnderrunCountOffset,
        ProducerHeartbeatQpcOffset,
        ResizeTransitionBase,
        ResizeTransitionBase + ResizeTransitionBytes,
        ResizeTransitionBase + ResizeTransitionBytes * 2,
    };

    public static readonly int[] Atomic32Offsets =
    {
        MagicOffset, ProducerActiveOffset, ConsumerFpsOffset, ConsumerActiveOffset, ConsumerWidthOffset, ConsumerHeightOffset,
    };
}
