/*
 * Reads and writes fixed-offset integers in a byte region with acquire, release or full-fence
 * ordering. The Span overloads pin the span and pass its length to the pointer overloads, which
 * call Validate before touching memory, so any access that is out of range or not naturally
 * aligned throws ArgumentException instead of reading or writing.
 */
namespace LantaRix.VirtualCamera.Shared;

/// <summary>
/// Thin, offset-validated wrappers over .NET's aligned volatile accesses. Every shared field has a fixed
/// offset and natural alignment in the ABI, so a misaligned access is a programming error: it throws
/// rather than silently falling back to an unfenced plain read.
/// </summary>
internal static partial class BridgeAtomics
{
    /// <summary>
    /// Pinning an empty span yields a null pointer, which Validate rejects.
    /// </summary>
    public static unsafe ulong ReadUInt64Acquire(Span<byte> memory, int offset)
    {
        fixed (byte* pointer = memory)
        {
            return ReadUInt64Acquire(pointer, memory.Length, offset);
        }
    }

    public static unsafe uint ReadUInt32Acquire(Span<byte> memory, int offset)
    {
        fixed (byte* pointer = memory)
        {
            return ReadUInt32Acquire(pointer, memory.Length, offset);
        }
    }

    public static unsafe void WriteUInt64Release(Span<byte> memory, int offset, ulong value)
    {
        fixed (byte* pointer = memory)
        {
            WriteUInt64Release(pointer, memory.Length, offset, value);
        }
    }

    public static unsafe void WriteUInt32Release(Span<byte> memory, int offset, uint value)
    {
        fixed (byte* pointer = memory)
        {
            WriteUInt32Release(pointer, memory.Length, offset, value);
        }
    }

    public static unsafe ulong ExchangeUInt64FullFence(Span<byte> memory, int offset, ulong value)
    {
        fixed (byte* pointer = memory)
        {
            return ExchangeUInt64FullFence(pointer, memory.Length, offset, value);
        }
    }

    public static unsafe ulong ReadUInt64Acquire(byte* pointer, int length, int offset)
    {
        Validate(pointer, length, offset, sizeof(ulong));
        // Volatile.Read gives acquire ordering: later memory accesses cannot move ahead of this
        // load.
        return Volatile.Read(ref *(ulong*)(pointer + offset));
    }

    public static unsafe uint ReadUInt32Acquire(byte* pointer, int length, int offset)
    {
        Validate(pointer, length, offset, sizeof(uint));
        return Volatile.Read(ref *(uint*)(pointer + offset));
    }

    public static unsafe void WriteUInt64Release(byte* pointer, int length, int offset, ulong value)
    {
        Validate(pointer, length, offset, sizeof(ulong));
        // Volatile.Write gives release ordering: earlier writes are visible no later than this
        // value.
        Volatile.Write(ref *(ulong*)(pointer + offset), value);
    }

    public static unsafe void WriteUInt32Release(byte* pointer, int length, int offset, uint value)
    {
        Validate(pointer, length, offset, sizeof(uint));
        Volatile.Write(ref *(uint*)(pointer + offset), value);
    }

    public static unsafe ulong ExchangeUInt64FullFence(byte* pointer, int length, int offset, ulong value)
    {
        Validate(pointer, length, offset, sizeof(ulong));
        // Returns the value held before the swap; Interlocked.Exchange orders it against both
        // earlier and later accesses.
        return Interlocked.Exchange(ref *(ulong*)(pointer + offset), value);
    }

    private static unsafe void Validate(byte* pointer, int length, int offset, int size)
    {
        // Comparing offset with length − size avoids overflow, and a length smaller than size
        // makes every offset fail. Example: a u64 at 104 in 512 bytes passes (104 ≤ 504, 104 % 8
        // == 0), but 172 fails. The address test also rejects a misaligned base pointer.
        if (pointer == null || offset < 0 || offset > length - size || offset % size != 0
            || (nint)(pointer + offset) % size != 0)
        {
            throw new ArgumentException("Bridge atomic access must be in range and naturally aligned.");
        }
    }
}
