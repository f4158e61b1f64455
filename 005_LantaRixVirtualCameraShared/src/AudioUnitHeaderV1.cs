/*
 * Immutable record grouping an audio unit's generation, frame position, timestamps, slot, counts
 * and flags; equality compares every field.
 */
using System;

namespace LantaRix.VirtualCamera.Shared;

internal sealed record AudioUnitHeaderV1(
    UInt64 UnitGeneration,
    UInt64 AbsoluteStartFrame,
    Int64 SourceMediaStart100ns,
    Int64 PresentationTime100ns,
    Int32 SlotIndex,
    Int32 FrameCount,
    Int32 SampleCount,
    BridgeAudioFlags Flags
);
