using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using TaldeLix.Core.Serializers.Jsons;

namespace TaldeLix.Core.Serializers.Binaries;

public static partial class AcBinarySerializer
{
    /// <summary>
    /// OPTIMIZED: Pool for reusing BinarySerializationContext instances
    /// Reduces GC pressure by reusing serialization contexts across calls
    ///
    /// Thread-safety: Fixed pool size of 16 contexts.
    /// When pool is full, contexts are disposed (returned to ArrayPool).
    /// </summary>
    private static class BinarySerializationContextPool
    {
        /// <summary>
        /// Contexts returned while the pool is full are disposed and not kept, which caps how much
        /// pooled memory is held.
        /// </summary>
        private const int MaxPoolSize = 16;
        private static readonly ConcurrentQueue<BinarySerializationContext> Pool = new();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static BinarySerializationContext Get(AcBinarySerializerOptions options)
        {
            // Reset applies the new options; Clear already ran when the context was returned.
            if (Pool.TryDequeue(out var context))
            {
                context.Reset(options);
                return context;
            }

            return new BinarySerializationContext(options);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Return(BinarySerializationContext context)
        {
            // Count and Enqueue are not atomic, so under contention the pool can briefly hold a
            // few more than MaxPoolSize.
            if (Pool.Count < MaxPoolSize)
            {
                // Clear runs before enqueueing so that no graph references or strings are held
                // while the context sits idle.
                context.Clear();
                Pool.Enqueue(context);
            }
            else
            {
                // Disposing hands the rented buffers back to ArrayPool; the context must not be
                // used again afterwards.
                context.Dispose();
            }
        }
    }

    /// <summary>
    /// High-performance serialization context with buffer management.
    /// Thread-local, no synchronization needed.
    /// OPTIMIZED: Uses pooled buffers and fast method calls.
    /// OPTIMIZED: Bloom filter for string interning hash lookups.
    /// </summary>
    internal sealed class BinarySerializationContext : IDisposable
    {
        /// <summary>
        /// Even a tiny requested capacity rents at least 256 bytes.
        /// </summary>
        private const int MinBufferSize = 256;
        /// <summary>
        /// Maximum size to keep the cached property buffers across pool rentals.
        /// Caches beyond this size are discarded to avoid unbounded memory growth.
        /// </summary>
        private const int PropertyIndexBufferMaxCache = 512;
        private const int PropertyStateBufferMaxCache = 512;
        private const int InitialInternCapacity = 32;
        private const int InitialPropertyNameCapacity = 32;
        private const int InitialReferenceCapacity = 16;
        private const int InitialMultiRefCapacity = 8;
        
        // Bloom filter parameters for string hash lookup
        // 256-bit filter = 4 ulongs
        private const int BloomFilterSize = 256;
        /// <summary>
        /// Bit indexes 0–255 cover the four ulong words.
        /// </summary>
        private const int BloomFilterMask = 255;

        private byte[] _buffer;
        private int _position;
        private int _initialBufferSize;

        // Reference handling
        // _scanOccurrences: tracks object occurrences during ScanReferences (first scan pass).
        // _writtenRefs: tracks which objects have been assigned a ref ID and written (second write pass).
        private Dictionary<object, int>? _scanOccurrences;
        private Dictionary<object, int>? _writtenRefs;
        // HashSet is kept for _multiReferenced specifically (only needs Contains, not the occurrence count).
        private HashSet<object>? _multiReferenced;
        private int _nextRefId;

        // String interning
        // Dictionary uses built-in StringComparer.Ordinal; GetValueRefOrAddDefault pattern eliminates double lookups.
        private Dictionary<string, int>? _internedStrings;
        private List<string>? _internedStringList;

        // PERF LAZARUS: Bloom filter for fast string hash pre-check during interning
        private ulong _bloomFilter0;
        private ulong _bloomFilter1;
        private ulong _bloomFilter2;
        private ulong _bloomFilter3;

        // Property name cache
        // Uses built-in StringComparer.Ordinal; GetValueRefOrAddDefault eliminates double lookup.
        private Dictionary<string, int>? _propertyNames;
        private List<string>? _propertyNameList;
        private int[]? _propertyIndexBuffer;
        private byte[]? _propertyStateBuffer;

        // PERF BRUTAL: Header placeholder for reserved header space
        private int _headerPosition;      // Position where header 2-byte placeholder starts
        /// <summary>
        /// The payload bytes reserved after the 2-byte version/flags slot; the body starts at
        /// _headerPosition + 2 + this.
        /// </summary>
        private int _estimatedHeaderSize; // Estimated size of reserved header payload

        public bool UseReferenceHandling { get; private set; }
        public bool UseStringInterning { get; private set; }
        public bool UseMetadata { get; private set; }
        public byte MaxDepth { get; private set; }
        public byte MinStringInternLength { get; private set; }
        public BinaryPropertyFilter? PropertyFilter { get; private set; }
        public int Position => _position;

        /// <summary>
        /// Rents the initial buffer from the shared pool
        /// </summary>
        public BinarySerializationContext(AcBinarySerializerOptions options)
        {
            // ArrayPool may return an array larger than asked for; _buffer.Length, not this value,
            // is the real capacity.
            _initialBufferSize = Math.Max(options.InitialBufferCapacity, MinBufferSize);
            _buffer = ArrayPool<byte>.Shared.Rent(_initialBufferSize);
            Reset(options);
        }

        public void Reset(AcBinarySerializerOptions options)
        {
            _position = 0;
            // Ref IDs start at 1; 0 and -1 are reserved for the "no ref" cases.
            _nextRefId = 1;

            UseReferenceHandling = options.UseReferenceHandling;
            UseStringInterning = options.UseStringInterning;
            UseMetadata = options.UseMetadata;
            MaxDepth = options.MaxDepth;
            MinStringInternLength = options.MinStringInternLength;
            PropertyFilter = options.PropertyFilter;

            _initialBufferSize = Math.Max(options.InitialBufferCapacity, MinBufferSize);
            
            // Only resize buffer if needed (avoids realloc on reuse)
            if (_buffer.Length < _initialBufferSize)
            {
                // A buffer that is too small is swapped out; its contents are unused because
                // position is already 0.
                ArrayPool<byte>.Shared.Return(_buffer);
                _buffer = ArrayPool<byte>.Shared.Rent(_initialBufferSize);
            }
        }

        /// <summary>
        /// Runs on return to the pool, so collections of object references do not keep a past graph
        /// alive.
        /// </summary>
        public void Clear()
        {
            _position = 0;
            _nextRefId = 1;
            
            // Reset bloom filter (4 ulongs)
            _bloomFilter0 = 0;
            _bloomFilter1 = 0;
            _bloomFilter2 = 0;
            _bloomFilter3 = 0;

            // Clear dicts but keep capacity high to avoid re-allocation
            ClearAndTrimIfNeeded(_scanOccurrences, 64);
            ClearAndTrimIfNeeded(_writtenRefs, 64);
            ClearAndTrimIfNeeded(_multiReferenced, 32);
            ClearAndTrimIfNeeded(_internedStrings, 128);
            ClearAndTrimIfNeeded(_propertyNames, 128);

            _propertyNameList?.Clear();
            _internedStringList?.Clear();

            ResetCachedPropertyIndices();

            // Free large caches on pool return (keeps small contexts small)
            if (_propertyIndexBuffer != null && _propertyIndexBuffer.Length > PropertyIndexBufferMaxCache)
            {
                ArrayPool<int>.Shared.Return(_propertyIndexBuffer);
                _propertyIndexBuffer = null;
            }

            if (_propertyStateBuffer != null && _propertyStateBuffer.Length > PropertyStateBufferMaxCache)
            {
                ArrayPool<byte>.Shared.Return(_propertyStateBuffer);
                _propertyStateBuffer = null;
            }
        }

        /// <summary>
        /// Property name indices live only in this context's name table, so nothing is reset here.
        /// </summary>
        private void ResetCachedPropertyIndices()
        {
        }

        public void Dispose()
        {
            if (_buffer != null)
            {
                ArrayPool<byte>.Shared.Return(_buffer);
                _buffer = null!;
            }
            if (_propertyIndexBuffer != null)
            {
                ArrayPool<int>.Shared.Return(_propertyIndexBuffer);
                _propertyIndexBuffer = null;
            }
            if (_propertyStateBuffer != null)
            {
                ArrayPool<byte>.Shared.Return(_propertyStateBuffer);
                _propertyStateBuffer = null;
            }
        }

        /// <summary>
        /// Register a string for interning. Returns index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int RegisterInternedString(string value)
        {
            // Ordinal comparison, so strings differing only by case or culture are interned
            // separately.
            _internedStrings ??= new Dictionary<string, int>(InitialInternCapacity, StringComparer.Ordinal);
            _internedStringList ??= new List<string>(InitialInternCapacity);

            // PERF LAZARUS: Bloom filter pre-check
            // Check if string "might" be present using 2 filter bits
            var hashCode = GetStringHash(value);
            
            // A clear bloom bit proves the string is new, so the dictionary is written without a
            // lookup first.
            if (!BloomFilterMightContain(hashCode))
            {
                // String definitely not present - skip Dictionary lookup
                var newIndex = _internedStringList.Count;
                // Indexes follow first appearance and are stable, e.g. the first interned string
                // is 0 and the second distinct one is 1.
                _internedStrings[value] = newIndex;
                _internedStringList.Add(value);
                BloomFilterAdd(hashCode);
                return newIndex;
            }

            // String might be present - do full lookup
            ref var index = ref CollectionsMarshal.GetValueRefOrAddDefault(_internedStrings, value, out bool exists);

            // A bloom hit can be a false positive; the dictionary has the final say.
            if (exists)
                return index;

            index = _internedStringList.Count;
            _internedStringList.Add(value);
            BloomFilterAdd(hashCode);

            return index;
        }

        /// <summary>
        /// PERF LAZARUS: Ultra-lightweight string hash for bloom filter.
        /// Combines length + first char + last char.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetStringHash(string value)
        {
            // Length 0 never reaches here from WriteString, which handles empty strings first.
            if (value.Length == 0) return 0;
            
            // hash: length * 31 + first char, then * 31 + last char
            var hash = value.Length;
            // Only length and the end chars feed the hash, e.g. "abc" gives ((3*31)+'a')*31+'c';
            // strings with the same length and ends collide and fall back to the dictionary.
            hash = (hash * 31) + value[0];
            if (value.Length > 1)
                hash = (hash * 31) + value[^1];
            
            return hash;
        }

        /// <summary>
        /// PERF LAZARUS: Check if bloom filter "might" contain the hash.
        /// Returns true if possibly present, false if definitely not present.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool BloomFilterMightContain(int hash)
        {
            // Use 2 bits from different parts of hash
            var bit1 = hash & BloomFilterMask;
            // The second bit comes from bits 8–15 of the hash.
            var bit2 = (hash >> 8) & BloomFilterMask;
            
            return BloomFilterTestBit(bit1) && BloomFilterTestBit(bit2);
        }

        /// <summary>
        /// PERF LAZARUS: Test bit in bloom filter
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool BloomFilterTestBit(int bit)
        {
            // bit / 64 gives ulong index, bit % 64 gives bit position
            var ulongIndex = bit >> 6;
            // ulongIndex is 0–3 because bit is masked to 0–255.
            var bitMask = 1UL << (bit & 63);
            
            return ulongIndex switch
            {
                0 => (_bloomFilter0 & bitMask) != 0,
                1 => (_bloomFilter1 & bitMask) != 0,
                2 => (_bloomFilter2 & bitMask) != 0,
                _ => (_bloomFilter3 & bitMask) != 0
            };
        }

        /// <summary>
        /// PERF LAZARUS: Add hash to bloom filter
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BloomFilterAdd(int hash)
        {
            // Use 2 bits from different parts of hash for better distribution
            var bit1 = hash & BloomFilterMask;
            var bit2 = (hash >> 8) & BloomFilterMask;
            
            BloomFilterSetBit(bit1);
            BloomFilterSetBit(bit2);
        }

        /// <summary>
        /// PERF LAZARUS: Set bit in bloom filter
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void BloomFilterSetBit(int bit)
        {
            var ulongIndex = bit >> 6;
            var bitMask = 1UL << (bit & 63);
            
            switch (ulongIndex)
            {
                case 0: _bloomFilter0 |= bitMask; break;
                case 1: _bloomFilter1 |= bitMask; break;
                case 2: _bloomFilter2 |= bitMask; break;
                case 3: _bloomFilter3 |= bitMask; break;
            }
        }

        /// <summary>
        /// Register a property name for metadata serialization
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RegisterPropertyName(string name)
        {
            _propertyNames ??= new Dictionary<string, int>(InitialPropertyNameCapacity, StringComparer.Ordinal);
            _propertyNameList ??= new List<string>(InitialPropertyNameCapacity);

            if (!_propertyNames.ContainsKey(name))
            {
                var index = _propertyNameList.Count;
                _propertyNames[name] = index;
                _propertyNameList.Add(name);
            }
        }

        /// <summary>
        /// Get index for property name
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetPropertyNameIndex(string name)
        {
            // Returns -1 for names that were never registered.
            return _propertyNames != null && _propertyNames.TryGetValue(name, out int index) ? index : -1;
        }

        /// <summary>
        /// OPTIMIZED: Rent a byte buffer for property state tracking.
        /// Buffer is reused across pool rentals (held for context lifetime, returned on Clear when large or on Dispose).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte[] RentPropertyStateBuffer(int size)
        {
            // Resize if cached buffer is too small for this type's actual property count
            if (_propertyStateBuffer == null || _propertyStateBuffer.Length < size)
            {
                // Return old buffer to pool if resizing (avoids leak on repeated grows)
                if (_propertyStateBuffer != null)
                    ArrayPool<byte>.Shared.Return(_propertyStateBuffer);
                // The pool may return a larger array, so callers should read only the first size
                // bytes.
                _propertyStateBuffer = ArrayPool<byte>.Shared.Rent(size);
            }
            return _propertyStateBuffer;
        }

        /// <summary>
        /// OPTIMIZED: Return property state buffer -- no-op because buffer is cached in the context
        /// and returned on Clear (when large) or Dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ReturnPropertyStateBuffer(byte[] buffer)
        {
            // No-op by design: exclusive context ownership through serialization session
        }

        /// <summary>
        /// Get final serialized data (returns array copy)
        /// OPTIMIZED: Uses CopyTo with Span for faster copy
        /// </summary>
        public byte[] ToArray()
        {
            // OPTIMIZED: Allocate uninitialized and copy
            var result = GC.AllocateUninitializedArray<byte>(_position, false);
            // Copies only the written bytes; the pooled buffer is usually larger than the output.
            _buffer.AsSpan(0, _position).CopyTo(result);
            return result;
        }

        /// <summary>
        /// OPTIMIZED: Write directly to provided buffer writer
        /// </summary>
        public void WriteTo(IBufferWriter<byte> writer)
        {
            // GetSpan may return more than requested; exactly _position bytes are copied and
            // advanced.
            var span = writer.GetSpan(_position);
            _buffer.AsSpan(0, _position).CopyTo(span);
            writer.Advance(_position);
        }

        /// <summary>
        /// Detaches serialized buffer to a pooled result that avoids final array copy.
        /// Caller is responsible for disposing returned result.
        /// </summary>
        public BinarySerializationResult DetachResult()
        {
            var detachedBuffer = _buffer;
            var detachedLength = _position;

            // Replace context buffer so Dispose() cannot return detached buffer to the pool.
            _buffer = ArrayPool<byte>.Shared.Rent(_initialBufferSize);
            _position = 0;

            return new BinarySerializationResult(detachedBuffer, detachedLength, pooled: true);
        }

        #region Property Filter Support

        /// <summary>
        /// Checks if a property should be serialized using the custom filter.
        /// Returns true if no filter is set or if the filter allows the property.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldSerializeProperty(object instance, AcBinarySerializer.BinaryPropertyAccessor property)
        {
            if (PropertyFilter == null)
                return true;

            // A fresh filter context is allocated for each property of each instance whenever a
            // filter is set.
            var context = new BinaryPropertyFilterContext(
                instance,
                property.DeclaringType,
                property.Name,
                property.PropertyType,
                property.ObjectGetter);

            return PropertyFilter(context);
        }

        /// <summary>
        /// Checks if a property should be included in metadata pre-registration.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldIncludePropertyInMetadata(AcBinarySerializer.BinaryPropertyAccessor property)
        {
            if (PropertyFilter == null)
                return true;

            // For metadata, we don't have an instance, so we pass null
            // The filter should be designed to handle null instance for metadata registration
            var context = new BinaryPropertyFilterContext(
                null, // No instance during metadata registration
                property.DeclaringType,
                property.Name,
                property.PropertyType,
                null);

            return PropertyFilter(context);
        }

        #endregion

        #region Buffer Management

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnsureCapacity(int additionalBytes)
        {
            var required = _position + additionalBytes;
            if (required <= _buffer.Length)
                return;

            // Growth lives in a separate method so that only the rare path pays for it.
            GrowBuffer(required);
        }

        /// <summary>
        /// NoInlining: cold path, keeps EnsureCapacity and its inlined hot-path callers small.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GrowBuffer(int required)
        {
            // The buffer at least doubles, e.g. 256 bytes needing 300 grows to 512, so repeated
            // appends are amortized.
            var newCapacity = Math.Max(_buffer.Length * 2, required);
            var newBuffer = ArrayPool<byte>.Shared.Rent(newCapacity);
            _buffer.AsSpan(0, _position).CopyTo(newBuffer);
            // The old buffer goes back to the pool after the copy; any span taken over it earlier
            // becomes invalid.
            ArrayPool<byte>.Shared.Return(_buffer);
            _buffer = newBuffer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteByte(byte value)
        {
            // A single-byte write only needs one slot, so this check replaces a full
            // EnsureCapacity call.
            if (_position >= _buffer.Length)
                GrowBuffer(_position + 1);
            _buffer[_position++] = value;
        }

        /// <summary>
        /// OPTIMIZED: Write type code + raw value in a single operation.
        /// Avoids separate EnsureCapacity calls for type code and data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteTypeCodeAndRaw<T>(byte typeCode, T value) where T : unmanaged
        {
            var totalSize = 1 + Unsafe.SizeOf<T>();
            EnsureCapacity(totalSize);
            // The tag and the unaligned value are written in one capacity check; the machine's
            // byte order is used.
            _buffer[_position++] = typeCode;
            Unsafe.WriteUnaligned(ref _buffer[_position], value);
            _position += Unsafe.SizeOf<T>();
        }

        /// <summary>
        /// OPTIMIZED: Write two bytes in a single operation
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteTwoBytes(byte b1, byte b2)
        {
            EnsureCapacity(2);
            _buffer[_position++] = b1;
            _buffer[_position++] = b2;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteBytes(ReadOnlySpan<byte> data)
        {
            EnsureCapacity(data.Length);
            data.CopyTo(_buffer.AsSpan(_position));
            _position += data.Length;
        }

        /// <summary>
        /// OPTIMIZED UNSAFE: Write raw value with an unaligned store
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteRaw<T>(T value) where T : unmanaged
        {
            var size = Unsafe.SizeOf<T>();
            EnsureCapacity(size);
            Unsafe.WriteUnaligned(ref _buffer[_position], value);
            _position += size;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteDecimalBits(decimal value)
        {
            EnsureCapacity(16);
            Span<int> bits = stackalloc int[4];
            // decimal.TryGetBits always succeeds with a four-int span.
            decimal.TryGetBits(value, bits, out _);
            MemoryMarshal.AsBytes(bits).CopyTo(_buffer.AsSpan(_position, 16));
            _position += 16;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteDateTimeBits(DateTime value)
        {
            // OPTIMIZED: Write ticks + kind in a single operation
            EnsureCapacity(9); // 8 for ticks + 1 for kind
            // The ticks are written in machine byte order, the same as other raw values.
            Unsafe.WriteUnaligned(ref _buffer[_position], value.Ticks);
            _buffer[_position + 8] = (byte)value.Kind;
            _position += 9;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteGuidBits(Guid value)
        {
            EnsureCapacity(16);
            value.TryWriteBytes(_buffer.AsSpan(_position, 16));
            _position += 16;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteDateTimeOffsetBits(DateTimeOffset value)
        {
            // OPTIMIZED: Write ticks + offset in a single operation
            EnsureCapacity(10); // 8 for ticks + 2 for offset
            Unsafe.WriteUnaligned(ref _buffer[_position], value.UtcTicks);
            ref var offsetRef = ref _buffer[_position + 8];
            // The offset is stored in whole minutes as a short; any seconds part is dropped.
            Unsafe.WriteUnaligned(ref offsetRef, (short)value.Offset.TotalMinutes);
            _position += 10;
        }

        #endregion

        #region Variable-Length Encoding

        /// <summary>
        /// PERF LAZARUS: Direct in-place write for VarUInt property count patching.
        /// Avoids temp array allocation. Patches in-place when value fits in existing space.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PatchVarUInt(int position, uint value)
        {
            // A count under 128 fits the one-byte placeholder exactly, so no data moves.
            if (value < 128)
            {
                // Single byte fast path - no varint encoding needed
                _buffer[position] = (byte)value;
            }
            else
            {
                PatchVarUIntSlow(position, value);
            }
        }

        /// <summary>
        /// Slow path for VarUInt patch - handles multi-byte varint encoding with possible buffer shift.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PatchVarUIntSlow(int position, uint value)
        {
            // Count how many bytes the old varint uses (max 5 for uint)
            var oldSize = 0;
            var checkPos = position;
            // The old width is read from the continuation bits at the patch position; for a fresh
            // placeholder it is 1.
            while (checkPos < _position && (_buffer[checkPos] & 0x80) != 0)
            {
                oldSize++;
                checkPos++;
            }
            oldSize++; // Include terminator byte

            // Sizes go up in 7-bit steps, e.g. 200 takes 2 bytes and 20000 takes 3.
            var newSize = GetVarUIntSize(value);

            if (newSize == oldSize)
            {
                // Perfect fit - write in place
                var p = position;
                while (value >= 128)
                {
                    _buffer[p++] = (byte)(value | 0x80);
                    value >>= 7;
                }
                _buffer[p] = (byte)value;
            }
            else if (newSize < oldSize)
            {
                // New value is smaller - shift data left
                var shiftAmount = oldSize - newSize;
                // Everything after the old varint slides left; Array.Copy handles the overlap.
                Array.Copy(_buffer, position + oldSize, _buffer, position + newSize, _position - position - oldSize);
                _position -= shiftAmount;

                // Write new value in place
                var p = position;
                while (value >= 128)
                {
                    _buffer[p++] = (byte)(value | 0x80);
                    value >>= 7;
                }
                _buffer[p] = (byte)value;
            }
            else
            {
                // New value is larger - need to shift right
                var shiftAmount = newSize - oldSize;
                // Capacity is ensured before the right shift so the copy stays inside the buffer.
                EnsureCapacity(shiftAmount);
                // Shifting moves every byte already written after the count, including nested
                // objects, so the cost grows with the body size.
                Array.Copy(_buffer, position + oldSize, _buffer, position + newSize, _position - position - oldSize);
                _position += shiftAmount;

                // Write new value in place
                var p = position;
                while (value >= 128)
                {
                    _buffer[p++] = (byte)(value | 0x80);
                    value >>= 7;
                }
                _buffer[p] = (byte)value;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int GetVarUIntSize(uint value)
        {
            // Limits are 2^7, 2^14, 2^21 and 2^28; the largest values take 5 bytes.
            return value < 128 ? 1 : value < 16384 ? 2 : value < 2097152 ? 3 : value < 268435456 ? 4 : 5;
        }

        public void WriteVarInt(int value)
        {
            // Zigzag maps 0,-1,1,-2 to 0,1,2,3 so small magnitudes of either sign stay short.
            var zigzag = (uint)((value << 1) ^ (value >> 31));
            if (zigzag < 128)
            {
                EnsureCapacity(1);
                _buffer[_position++] = (byte)zigzag;
            }
            else
            {
                EnsureCapacity(5); // max 5 bytes for int varint
                WriteVarUIntInternal(zigzag);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteVarUInt(uint value)
        {
            // Fast path for single-byte values (most common)
            if (value < 128)
            {
                EnsureCapacity(1);
                _buffer[_position++] = (byte)value;
            }
            else
            {
                EnsureCapacity(5);
                WriteVarUIntInternal(value);
            }
        }

        /// <summary>
        /// OPTIMIZED: Write varint without bounds checking - caller ensures capacity
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WriteVarUIntInternal(uint value)
        {
            // LEB128: low 7 bits first, high bit set on every byte except the last; e.g. 300
            // becomes AC 02.
            while (value >= 128)
            {
                _buffer[_position++] = (byte)(value | 0x80);
                value >>= 7;
            }
            _buffer[_position++] = (byte)value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteVarLong(long value)
        {
            var zigzag = (ulong)((value << 1) ^ (value >> 63));
            if (zigzag < 128)
            {
                EnsureCapacity(1);
                _buffer[_position++] = (byte)zigzag;
            }
            else
            {
                // A 64-bit varint can need up to 10 bytes (ceil(64/7)).
                EnsureCapacity(10); // max 10 bytes for long varint
                WriteVarULongInternal(zigzag);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteVarULong(ulong value)
        {
            if (value < 128)
            {
                EnsureCapacity(1);
                _buffer[_position++] = (byte)value;
            }
            else
            {
                EnsureCapacity(10);
                WriteVarULongInternal(value);
            }
        }

        /// <summary>
        /// OPTIMIZED: Write varint without bounds checking - caller ensures capacity
        /// PERF LAZARUS v2: In-place write without temp copy
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void WriteVarULongInternal(ulong value)
        {
            while (value >= 128)
            {
                _buffer[_position++] = (byte)(value | 0x80);
                value >>= 7;
            }
            _buffer[_position++] = (byte)value;
        }

        #endregion

        #region String Writing

        /// <summary>
        /// Optimized string writing with ASCII fast path.
        /// ASCII strings get direct byte copy.
        /// Uses Ascii.FromUtf16 for standard, SIMD-optimized ASCII conversion.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteStringUtf8(string value)
        {
            // PERF LAZARUS: SIMD-based ASCII check
            if (Ascii.IsValid(value))
            {
                // Pure ASCII string - direct copy (fastest path)
                WriteVarUInt((uint)value.Length);
                EnsureCapacity(value.Length);
                
                // PERF LAZARUS: Hardware-accelerated ASCII conversion
                Ascii.FromUtf16(value, _buffer.AsSpan(_position, value.Length), out _);
                _position += value.Length;
            }
            else
            {
                // Unicode string - use UTF8 encoding
                var byteCount = Utf8NoBom.GetByteCount(value);
                WriteVarUInt((uint)byteCount);
                EnsureCapacity(byteCount);
                // Unpaired surrogates are replaced by the encoder, so such strings do not come
                // back unchanged.
                Utf8NoBom.GetBytes(value.AsSpan(), _buffer.AsSpan(_position, byteCount));
                _position += byteCount;
            }
        }

        /// <summary>
        /// OPTIMIZED: Write pre-encoded UTF8 property name.
        /// Bypasses Encoding.UTF8.GetBytes() call - significant boost for high-frequency property writing.
        /// PERF LAZARUS v2: Direct write without temp copy
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WritePreencodedPropertyName(ReadOnlySpan<byte> utf8Name)
        {
            // PERF LAZARUS: Write directly without temp buffer copy
            WriteByte(BinaryTypeCode.String);
            // Every property name is written in full on every object when metadata is off; FixStr
            // and interning are not used.
            WriteVarUInt((uint)utf8Name.Length);
            WriteBytes(utf8Name);
        }

        #endregion

        #region Specialized Array Writing

        /// <summary>
        /// OPTIMIZED: Write integer array with VarInt encoding optimized for small numbers.
        /// </summary>
        public void WriteInt32ArrayOptimized(int[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                var value = array[i];
                if (BinaryTypeCode.TryEncodeTinyInt(value, out var tinyCode))
                {
                    WriteByte(tinyCode);
                }
                else
                {
                    WriteByte(BinaryTypeCode.Int32);
                    WriteVarInt(value);
                }
            }
        }

        /// <summary>
        /// OPTIMIZED: Write long array with VarInt encoding optimized for small numbers.
        /// </summary>
        public void WriteLongArrayOptimized(long[] array)
        {
            for (int i = 0; i < array.Length; i++)
            {
                var value = array[i];
                // Fast path: small numbers can use Int32 encoding
                if (value >= int.MinValue && value <= int.MaxValue)
                {
                    var intValue = (int)value;
                    if (BinaryTypeCode.TryEncodeTinyInt(intValue, out var tinyCode))
                    {
                        WriteByte(tinyCode);
                    }
                    else
                    {
                        WriteByte(BinaryTypeCode.Int32);
                        WriteVarInt(intValue);
                    }
                    continue;
                }

                // Large numbers use Int64 encoding
                WriteByte(BinaryTypeCode.Int64);
                WriteVarLong(value);
            }
        }


        /// <summary>
        /// OPTIMIZED: Write double array with per-item encoding
        /// PERF LAZARUS: Bulk write type codes and values
        /// </summary>
        public void WriteDoubleArrayBulk(double[] array)
        {
            // One capacity check for the whole array; each element still carries its own Float64
            // tag.
            EnsureCapacity(array.Length * 9); // 1 byte type + 8 bytes double each
            for (int i = 0; i < array.Length; i++)
            {
                _buffer[_position++] = BinaryTypeCode.Float64;
                Unsafe.WriteUnaligned(ref _buffer[_position], array[i]);
                _position += 8;
            }
        }

        /// <summary>
        /// OPTIMIZED: Write float array with per-item encoding
        /// PERF LAZARUS: Bulk write type codes and values
        /// </summary>
        public void WriteFloatArrayBulk(float[] array)
        {
            EnsureCapacity(array.Length * 5); // 1 byte type + 4 bytes float each
            for (int i = 0; i < array.Length; i++)
            {
                _buffer[_position++] = BinaryTypeCode.Float32;
                Unsafe.WriteUnaligned(ref _buffer[_position], array[i]);
                _position += 4;
            }
        }

        /// <summary>
        /// OPTIMIZED: Write GUID array with per-item encoding
        /// PERF LAZARUS: Bulk write type codes and values
        /// </summary>
        public void WriteGuidArrayBulk(Guid[] array)
        {
            EnsureCapacity(array.Length * 17); // 1 byte type + 16 bytes GUID each
            for (int i = 0; i < array.Length; i++)
            {
                _buffer[_position++] = BinaryTypeCode.Guid;
                array[i].TryWriteBytes(_buffer.AsSpan(_position, 16));
                _position += 16;
            }
        }

        #endregion

        #region SIMD-Optimized Operations

        /// <summary>
        /// SIMD-optimized memory copy for large byte arrays.
        /// Uses Vector&lt;byte&gt; when hardware accelerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteBytesSimd(ReadOnlySpan<byte> source)
        {
            EnsureCapacity(source.Length);

            var dest = _buffer.AsSpan(_position, source.Length);

            // Falls back to a plain copy for short input or hardware without vector support.
            if (Vector.IsHardwareAccelerated && source.Length >= Vector<byte>.Count * 2)
            {
                CopyWithSimd(source, dest);
            }
            else
            {
                source.CopyTo(dest);
            }

            _position += source.Length;
        }

        /// <summary>
        /// SIMD-accelerated memcpy in vector-sized chunks
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyWithSimd(ReadOnlySpan<byte> source, Span<byte> destination)
        {
            int vectorSize = Vector<byte>.Count;
            int i = 0;
            int vectorEnd = source.Length / vectorSize;

            for (int v = 0; v < vectorEnd; v++)
            {
                // The Vector<byte> constructor needs at least vectorSize bytes in the slice, which
                // the loop bound guarantees.
                var vec = new Vector<byte>(source.Slice(i, vectorSize));
                vec.CopyTo(destination.Slice(i, vectorSize));
                i += vectorSize;
            }

            // Handle remainder
            if (i < source.Length)
            {
                source.Slice(i).CopyTo(destination.Slice(i));
            }
        }

        /// <summary>
        /// SIMD-optimized bulk write for numeric arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteDoubleBulkRaw(ReadOnlySpan<double> values)
        {
            // Reinterpret double array as byte array for SIMD copy
            var bytes = MemoryMarshal.AsBytes(values);
            WriteBytesSimd(bytes);
        }

        /// <summary>
        /// SIMD-optimized bulk write for float arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteFloatBulkRaw(ReadOnlySpan<float> values)
        {
            var bytes = MemoryMarshal.AsBytes(values);
            WriteBytesSimd(bytes);
        }

        #endregion
        #region Header Placeholder Support

        /// <summary>
        /// Estimates the required size for header payload (properties + interns).
        /// Uses character counts as a fast estimate; FinalizeHeaderSections corrects any difference.
        /// </summary>
        public int EstimateHeaderPayloadSize()
        {
            // The estimate uses char counts and never overcounts ASCII; non-ASCII names need more
            // bytes, and FinalizeHeaderSections then shifts the body.
            int size = 0;

            // Properties section
            if (UseMetadata && _propertyNameList is { Count: > 0 })
            {
                // Mirrors the section layout FinalizeHeaderSections writes: a count, then a
                // length-prefixed string for each name.
                size += GetVarUIntSize((uint)_propertyNameList.Count);
                foreach (var name in _propertyNameList)
                {
                    var charCount = name.Length;
                    size += GetVarUIntSize((uint)charCount) + charCount;
                }
            }

            // Interns section
            if (UseStringInterning && _internedStringList is { Count: > 0 })
            {
                size += GetVarUIntSize((uint)_internedStringList.Count);
                foreach (var str in _internedStringList)
                {
                    var charCount = str.Length;
                    size += GetVarUIntSize((uint)charCount) + charCount;
                }
            }
            
            // Zero when neither section exists, and then no header payload space is reserved.
            return size;
        }

        /// <summary>
        /// Writes header placeholder at current position (2 bytes: version + flags).
        /// Call this BEFORE serializing body data.
        /// </summary>
        public void WriteHeaderPlaceholder()
        {
            // The two bytes reserved here are filled last, once the flags are known.
            EnsureCapacity(2);
            _headerPosition = _position;
            _position += 2; // Reserve space for version (1 byte) + flags (1 byte)
            _estimatedHeaderSize = 0;
        }

        /// <summary>
        /// Reserves space for the header payload before the body is serialized.
        /// FinalizeHeaderSections fills it in after the body has been written.
        /// </summary>
        public void ReserveHeaderSpace(int estimatedSize)
        {
            // Leaves _estimatedHeaderSize at 0 from the placeholder call, so finalizing starts the
            // header right after the 2 bytes.
            if (estimatedSize <= 0) return;
            
            EnsureCapacity(estimatedSize);
            _estimatedHeaderSize = estimatedSize;
            _position += estimatedSize; // Reserve space before body
        }

        /// <summary>
        /// Finalizes header sections by moving body data and writing metadata at front.
        /// Call this AFTER serializing body data.
        /// Writes propertyNames + internedStrings right after the 2-byte placeholder.
        /// </summary>
        public void FinalizeHeaderSections()
        {
            // A section is written only when its list is non-empty, and its flag bit follows the
            // same rule.
            var hasMetadata = UseMetadata && _propertyNameList is { Count: > 0 };
            var hasInterns = UseStringInterning && _internedStringList is { Count: > 0 };

            // Calculate actual header size needed
            int actualHeaderSize = 0;
            
            if (hasMetadata)
            {
                actualHeaderSize += GetVarUIntSize((uint)_propertyNameList!.Count);
                foreach (var name in _propertyNameList)
                {
                    var byteCount = Utf8NoBom.GetByteCount(name);
                    actualHeaderSize += GetVarUIntSize((uint)byteCount) + byteCount;
                }
            }
            if (hasInterns)
            {
                actualHeaderSize += GetVarUIntSize((uint)_internedStringList!.Count);
                foreach (var str in _internedStringList)
                {
                    var byteCount = Utf8NoBom.GetByteCount(str);
                    actualHeaderSize += GetVarUIntSize((uint)byteCount) + byteCount;
                }
            }

            // Get body size (all data written after reserved header space)
            int headerReservedSize = _headerPosition + 2 + _estimatedHeaderSize;
            // The body runs from the end of the reserved space to _position.
            int bodySize = _position - headerReservedSize;
            
            // If actual header size differs from the estimate, we need to shift body
            if (actualHeaderSize != _estimatedHeaderSize && bodySize > 0)
            {
                // A negative value means the estimate was too large and the body moves left; a
                // positive one means it moves right.
                int sizeDiff = actualHeaderSize - _estimatedHeaderSize;
                
                // Ensure capacity for shifting
                if (sizeDiff > 0)
                {
                    // Right shifts need room past _position first; left shifts never do.
                    EnsureCapacity(sizeDiff);
                }
                
                // Shift body data
                // Source: body is at (_headerPosition + 2 + _estimatedHeaderSize)
                // Destination: body should be at (_headerPosition + 2 + actualHeaderSize)
                int sourceOffset = _headerPosition + 2 + _estimatedHeaderSize;
                int destOffset = _headerPosition + 2 + actualHeaderSize;
                
                if (sizeDiff != 0)
                {
                    // Array.Copy handles overlapping regions
                    System.Array.Copy(_buffer, sourceOffset, _buffer, destOffset, bodySize);
                    _position += sizeDiff;
                }
            }

            // Write header at correct position
            int writePos = _headerPosition + 2; // Skip 2-byte placeholder
            
            // Properties section
            if (hasMetadata)
            {
                // The properties section always comes before interns; a reader depends on that
                // order and on the flag bits.
                writePos = WriteVarUIntAt(writePos, (uint)_propertyNameList!.Count);
                foreach (var name in _propertyNameList)
                {
                    writePos = WriteStringAt(writePos, name);
                }
            }
            
            // Interns section
            if (hasInterns)
            {
                writePos = WriteVarUIntAt(writePos, (uint)_internedStringList!.Count);
                foreach (var str in _internedStringList)
                {
                    writePos = WriteStringAt(writePos, str);
                }
            }
            
            // Write version and flags into the header placeholder
            byte flags = (byte)(BinaryFormatFlags.LittleEndian | BinaryFormatFlags.VarIntEncoding);
            if (hasMetadata) flags |= (byte)BinaryFormatFlags.UsePropertyMetadata;
            if (UseReferenceHandling) flags |= (byte)BinaryFormatFlags.UseReferenceHandling;
            if (hasInterns) flags |= (byte)BinaryFormatFlags.UseStringInterning;

            // The version byte is written last, so a buffer read before finalizing has no valid
            // header.
            _buffer[_headerPosition] = BinaryFormatFlags.CurrentVersion;
            _buffer[_headerPosition + 1] = flags;
        }

        /// <summary>
        /// Writes VarUInt at specified position and returns new position.
        /// Does NOT modify _position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int WriteVarUIntAt(int pos, uint value)
        {
            // The caller must have made room; this method never grows the buffer.
            while (value >= 128)
            {
                _buffer[pos++] = (byte)(value | 0x80);
                value >>= 7;
            }
            _buffer[pos++] = (byte)value;
            return pos;
        }

        /// <summary>
        /// Writes string (length prefix + bytes) at specified position and returns new position.
        /// Does NOT modify _position.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int WriteStringAt(int pos, string value)
        {
            var byteCount = Utf8NoBom.GetByteCount(value); // OPTIMIZED: cached instance, avoids re-alloc
            pos = WriteVarUIntAt(pos, (uint)byteCount);
            // Room was made by the shift calculation, which uses the same UTF-8 byte counts.
            Utf8NoBom.GetBytes(value.AsSpan(), _buffer.AsSpan(pos, byteCount));
            return pos + byteCount;
        }

        #endregion

        #region Reference Handling

        /// <summary>
        /// Pre-scan object graph: count occurrences, detect multi-reference objects.
        /// Single-reference objects do not get ref IDs (written inline with a -1 marker).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TrackForScanning(object obj)
        {
            // Keyed by reference identity, so value-equal objects are treated as distinct.
            _scanOccurrences ??= new Dictionary<object, int>(InitialReferenceCapacity, TaldeLix.Core.Serializers.Jsons.ReferenceEqualityComparer.Instance);
            _multiReferenced ??= new HashSet<object>(InitialMultiRefCapacity, TaldeLix.Core.Serializers.Jsons.ReferenceEqualityComparer.Instance);

            // Get-or-add with count increment - single hash lookup via ref access
            ref var occurrences = ref CollectionsMarshal.GetValueRefOrAddDefault(_scanOccurrences, obj, out bool exists);
            // A repeat visit marks the object as shared and stops descending, which also ends
            // cycles.
            if (exists)
            {
                occurrences++;
                _multiReferenced.Add(obj);
                return false; // Already scanned
            }

            // First encounter - count is 1
            occurrences = 1;
            return true; // New scan
        }

        /// <summary>
        /// Checks whether an object should receive a ref ID in the binary payload.
        /// Only multi-reference objects get ref IDs. Single-reference objects are written inline.
        /// Sets refId=0 for single-reference objects (they are written but not tracked in _writtenRefs).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ShouldWriteRef(object obj, out int refId)
        {
            // Only assign ref IDs to multi-reference objects
            if (_multiReferenced != null && _multiReferenced.Contains(obj))
            {
                // Created lazily because graphs with no shared objects never need it.
                _writtenRefs ??= new Dictionary<object, int>(32, TaldeLix.Core.Serializers.Jsons.ReferenceEqualityComparer.Instance);
                // Once an ID has been written, later visits go through TryGetExistingRef in
                // WriteValue and never reach here.
                if (!_writtenRefs.ContainsKey(obj))
                {
                    refId = _nextRefId++;
                    return true; // Multi-reference - first time
                }
            }

            // Single-reference (or already written inline) - no ref ID needed, write inline
            refId = 0;
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkAsWritten(object obj, int refId) => _writtenRefs![obj] = refId;

        /// <summary>
        /// Looks up an existing ref ID for an already-written multi-reference object.
        /// Returns true and sets refId if the object was already written with a ref ID (back-reference case).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryGetExistingRef(object obj, out int refId)
        {
            // Only objects already written with an ID are found, so the first occurrence is always
            // written in full.
            if (_writtenRefs != null && _writtenRefs.TryGetValue(obj, out refId))
                return true;

            refId = 0;
            return false;
        }

        /// <summary>
        /// Clears a dictionary and trims it if it exceeds the maximum capacity.
        /// This prevents unbounded memory growth when processing large object graphs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ClearAndTrimIfNeeded<TKey, TValue>(Dictionary<TKey, TValue>? dict, int maxCapacity) where TKey : notnull
        {
            if (dict == null) return;

            dict.Clear();

            // EnsureCapacity(0) returns the current capacity (does not allocate if already >= 0)
            if (dict.EnsureCapacity(0) > maxCapacity)
            {
                dict.TrimExcess();
            }
        }

        /// <summary>
        /// Clears a HashSet and trims it if it exceeds the maximum capacity.
        /// This prevents unbounded memory growth when processing large object graphs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void ClearAndTrimIfNeeded<T>(HashSet<T>? set, int maxCapacity) where T : notnull
        {
            if (set == null) return;

            set.Clear();

            // EnsureCapacity(0) returns the current capacity (does not allocate if already >= 0)
            if (set.EnsureCapacity(0) > maxCapacity)
            {
                set.TrimExcess();
            }
        }

        #endregion

        #region Optimized String Writing
        
        /// <summary>
        /// OPTIMIZED: Write short ASCII string with single byte length prefix.
        /// Avoids VarUInt encoding for common short strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteFixStr(string value)
        {
            // CanEncodeAsFixStr must have passed for this length, and the string must be pure
            // ASCII.
            var len = value.Length;
            EnsureCapacity(1 + len);
            // Tag and length share one byte, so no length prefix follows.
            _buffer[_position++] = BinaryTypeCode.EncodeFixStr(len);
            // Direct ASCII copy
            Ascii.FromUtf16(value.AsSpan(), _buffer.AsSpan(_position, len), out _);
            _position += len;
        }
        
        /// <summary>
        /// OPTIMIZED: Write pre-encoded UTF8 FixStr directly.
        /// Zero encoding overhead - just copy bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WriteFixStrBytes(ReadOnlySpan<byte> utf8Bytes)
        {
            // The input must be ASCII/UTF-8 bytes whose length FixStr can encode.
            var len = utf8Bytes.Length;
            EnsureCapacity(1 + len);
            _buffer[_position++] = BinaryTypeCode.EncodeFixStr(len);
            utf8Bytes.CopyTo(_buffer.AsSpan(_position, len));
            _position += len;
        }
        
        #endregion
    }
}
