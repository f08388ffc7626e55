using System;
using System.Buffers;

namespace TaldeLix.Core.Serializers.Binaries;

public static partial class AcBinarySerializer
{
    /// <summary>
    /// An opaque disposable result container for pooled serialization buffers.
    /// Guarantees deterministic return of the pooled buffer without double-return issues.
    /// </summary>
    public sealed class BinarySerializationResult : IDisposable
    {
        /// <summary>
        /// False for FromImmutable results, whose arrays never came from ArrayPool.
        /// </summary>
        private readonly bool _pooled;
        private bool _disposed;

        /// <summary>
        /// When pooled is true, the result owns buffer and must be the only party to return it.
        /// </summary>
        internal BinarySerializationResult(byte[] buffer, int length, bool pooled)
        {
            Buffer = buffer;
            Length = length;
            _pooled = pooled;
        }

        /// <summary>Underlying buffer. May be larger than <see cref="Length"/>.</summary>
        public byte[] Buffer { get; }

        /// <summary>Number of valid bytes in <see cref="Buffer"/>.</summary>
        public int Length { get; }

        /// <summary>Read-only span of the valid portion: Buffer[0..Length].</summary>
        public ReadOnlySpan<byte> Span => Buffer.AsSpan(0, Length);

        /// <summary>Read-only memory of the valid portion: Buffer[0..Length].</summary>
        public ReadOnlyMemory<byte> Memory => new ReadOnlyMemory<byte>(Buffer, 0, Length);

        /// <summary>Materializes an exact-size array from <see cref="Buffer"/>.</summary>
        public byte[] ToArray()
        {
            // Copies so the array stays valid after Dispose returns Buffer to the pool.
            var exact = GC.AllocateUninitializedArray<byte>(Length);
            Buffer.AsSpan(0, Length).CopyTo(exact);
            return exact;
        }

        public void Dispose()
        {
            // Makes repeated Dispose calls safe; the buffer goes back to the pool only once.
            if (_disposed) return;
            _disposed = true;

            if (_pooled)
            {
                // After this, Buffer, Span and Memory point at pool-owned memory and must not be
                // read.
                ArrayPool<byte>.Shared.Return(Buffer);
            }
        }

        /// <summary>
        /// The array is used as-is, and its whole length counts as valid data.
        /// </summary>
        internal static BinarySerializationResult FromImmutable(byte[] buffer) => new(buffer, buffer.Length, pooled: false);
    }
}
