/*
 * Immutable record bundling one video buffer's generations, timing stamps, slot, image geometry,
 * byte count, pixel format and flags.
 */
using System;

namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Parameter order fixes the constructor and deconstruction positions, so reordering can swap
/// same-typed values at positional call sites without a compile error.
/// </summary>
internal sealed record VideoBufferHeaderV1(
    UInt64 BufferGeneration,
    UInt64 ResolutionGeneration,
    UInt64 PublicationToken,
    Int64 RequestIdentity,
    Int64 DeadlineQpc,
    Int64 SourceMediaStart100ns,
    Int64 CallbackQpc,
    Int64 ProducerPublishedQpc,
    Int64 MappingPublishedQpc,
    Int64 OwnedSequence,
    Int32 SlotIndex,
    Int32 Width,
    Int32 Height,
    Int32 Stride,
    Int32 FramesPerSecond,
    Int32 ByteCount,
    BridgeVideoFormat PixelFormat,
    BridgeAlphaMode AlphaMode,
    BridgeOrientation Orientation,
    BridgeVideoFlags Flags
);
