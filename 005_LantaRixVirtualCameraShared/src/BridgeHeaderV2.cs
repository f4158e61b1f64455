/*
 * Holds one immutable snapshot of the bridge header fields, covering frame layout, timing epoch,
 * audio frame counters, drop counts and producer and consumer state.
 */
namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// As a positional record it gets value equality and with-expressions, and its constructor checks
/// no ranges.
/// </summary>
internal sealed record BridgeHeaderV2(
    int SlotIndex,
    int Width,
    int Height,
    int Stride,
    int FramesPerSecond,
    ulong ResolutionGeneration,
    long QpcFrequency,
    long EpochQpc,
    long EpochUnixMilliseconds,
    ulong VideoPublicationWord,
    ulong AudioWriteFrame,
    ulong AudioFloorFrame,
    ulong AudioReadFrame,
    ulong SourceDropCount,
    ulong ProducerOverrunCount,
    ulong TornReadCount,
    ulong FilterUnderrunCount,
    ulong ProducerHeartbeatQpc,
    uint ProducerActive,
    uint ConsumerFps,
    uint ConsumerActive,
    uint ConsumerWidth,
    uint ConsumerHeight);
