using System.Runtime.CompilerServices;
using TaldeLix.Core.Serializers.Jsons;

namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Options are init-only, and the presets below are shared static instances. Build variants with an
/// object initializer instead of changing a preset.
/// </summary>
public sealed class AcBinarySerializerOptions : AcSerializerOptions
{
    /// <summary>Current binary format version. Embedded in binary data for migration support.</summary>
    public const byte FormatVersion = 1;

    /// <summary>
    /// Evaluated once per process. It supplies the defaults of IsWasm and UseStringCaching, so
    /// browser builds get caching without any configuration.
    /// </summary>
    private static readonly bool DetectedIsWasm = OperatingSystem.IsBrowser();

    // ==================== PRESET INSTANCES ====================

    /// <summary>Server-optimized default options with full metadata support and string interning.</summary>
    public static readonly AcBinarySerializerOptions Default = new();

    /// <summary>Fastest serialization - omits type metadata and string interning.</summary>
    public static readonly AcBinarySerializerOptions FastMode = new()
    {
        UseMetadata = false,
        UseStringInterning = false,
        UseReferenceHandling = false,
    };

    /// <summary>Shallow copy mode - serializes only root-level primitive properties, no references.</summary>
    public static readonly AcBinarySerializerOptions ShallowCopy = new()
    {
        MaxDepth = 0,
        UseMetadata = false,
        UseStringInterning = false,
        UseReferenceHandling = false,
    };

    /// <summary>WASM-optimized options with string caching.</summary>
    public static readonly AcBinarySerializerOptions WasmOptimized = new()
    {
        IsWasm = true,
        UseStringCaching = true,
    };

    // ==================== PROPERTIES ====================

    public BinaryPropertyFilter? PropertyFilter { get; init; }

    /// <summary>
    /// Fixed to Binary by default so the base options identify this serializer.
    /// </summary>
    public override AcSerializerType SerializerType { get; init; } = AcSerializerType.Binary;

    public bool IsWasm { get; init; } = DetectedIsWasm;

    /// <summary>
    /// The setter is private init, so only initializers inside this class can change it, such as
    /// WasmOptimized. Everyone else gets the browser-detected default.
    /// </summary>
    public bool UseStringCaching { get; private init; } = DetectedIsWasm;

    public int MaxCachedStringLength { get; init; } = 64;

    public bool UseMetadata { get; init; } = true;

    public bool UseStringInterning { get; init; } = true;

    /// <summary>
    /// Stored as a byte, so the threshold can range from 0 to 255 characters.
    /// </summary>
    public byte MinStringInternLength { get; init; } = 4; // Need at least 4 chars -> 5 bytes for 2-byte index, otherwise Raw is better

    public int InitialBufferCapacity { get; init; } = 4096;

    /// <summary>
    /// When true, items removed from their parent collection are also removed from any target collection.
    /// Applies only to (I/)Identifiable{TKey} collections with known element types (serializer-only guard).
    /// Default: false — removal propagation is opt-in.
    /// </summary>
    public bool RemoveOrphanedItems { get; init; } = false;

    // ==================== CONVENIENCE FACTORY METHODS ====================

    /// <summary>Creates options for configuring MaxDepth.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static AcBinarySerializerOptions WithMaxDepth(byte maxDepth) => new() { MaxDepth = maxDepth };

    /// <summary>Creates options with reference handling disabled (faster, no circular ref support).</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static AcBinarySerializerOptions WithoutReferenceHandling() => new() { UseReferenceHandling = false };

    /// <summary>Creates options with metadata disabled (no type hints in output).</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static AcBinarySerializerOptions WithoutMetadata() => new() { UseMetadata = false };
}
