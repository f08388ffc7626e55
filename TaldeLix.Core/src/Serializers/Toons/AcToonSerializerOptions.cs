using TaldeLix.Core.Serializers.Jsons;

namespace TaldeLix.Core.Serializers.Toons;

/// <summary>
/// Options for TOON serialization
/// </summary>
public sealed class AcToonSerializerOptions : AcSerializerOptions
{
    /// <summary>MaxDepth-tal létrehozott opciók (gyors helper)</summary>
    public static AcToonSerializerOptions WithMaxDepth(byte maxDepth) => new() { MaxDepth = maxDepth };
    
    /// <summary>Reference handling nélküli opciók</summary>
    public static AcToonSerializerOptions WithoutReferenceHandling() => new() { UseReferenceHandling = false };
    
    /// <summary>Serializer type</summary>
    public override AcSerializerType SerializerType { get; init; } = AcSerializerType.Toon;
    
    /// <summary>
    /// If true, includes metadata (schema) in the output
    /// </summary>
    public bool UseMeta { get; init; } = true;
    
    /// <summary>
    /// Serialization mode
    /// </summary>
    public ToonSerializationMode Mode { get; init; } = ToonSerializationMode.Full;
    
    /// <summary>
    /// If true, uses indentation for nested structures
    /// </summary>
    public bool UseIndentation { get; init; } = true;
    
    /// <summary>
    /// Indentation string (defaults to 2 spaces)
    /// </summary>
    public string IndentString { get; init; } = "  ";
    
    /// <summary>
    /// If true, includes type hints inline for complex nested types
    /// </summary>
    public bool UseInlineTypeHints { get; init; } = false;
    
    /// <summary>
    /// If true, includes comments in inline (#) for object references
    /// </summary>
    public bool UseInlineComments { get; init; } = false;
    
    /// <summary>
    /// If true, includes collection item count in output
    /// </summary>
    public bool ShowCollectionCount { get; init; } = true;
    
    /// <summary>
    /// If true, uses multi-line strings (""" delimiters) for strings exceeding threshold
    /// </summary>
    public bool UseMultiLineStrings { get; init; } = true;
    
    /// <summary>
    /// Character count threshold for multi-line strings
    /// </summary>
    public int MultiLineStringThreshold { get; init; } = 80;
    
    /// <summary>
    /// If true, includes enhanced metadata (descriptions, constraints) for properties with [AcDescription] attribute
    /// </summary>
    public bool UseEnhancedMetadata { get; init; } = true;
    
    /// <summary>
    /// If true, omits properties with default values (null, 0, empty string) in DataOnly mode.
    /// Removes *some* redundancy when combined with metadata - LLM can assume defaults.
    /// </summary>
    public bool OmitDefaultValues { get; init; } = true;
    
    /// <summary>
    /// If true, writes native type names in Meta and Data sections.
    /// When false, only C# types are used for implementation.
    /// Enables nested meta parsing for complex types.
    /// </summary>
    public bool WriteTypeNames { get; init; } = true;
    
    /// <summary>
    /// Maximum characters for example strings.
    /// </summary>
    public int MaxExampleStringLength { get; init; } = 50;
    
    // Preset configurations
    
    /// <summary>
    /// Default configuration with full mode and metadata
    /// </summary>
    public new static readonly AcToonSerializerOptions Default = new()
    {
        Mode = ToonSerializationMode.Full,
        UseMeta = true,
        UseIndentation = true,
        OmitDefaultValues = true,
        WriteTypeNames = true
    };
    
    /// <summary>
    /// Configuration with only metadata (no actual data)
    /// </summary>
    public static readonly AcToonSerializerOptions MetaOnly = new()
    {
        Mode = ToonSerializationMode.MetaOnly,
        UseMeta = true,
        UseIndentation = true,
        UseInlineComments = true
    };
    
    /// <summary>
    /// Configuration with only data (no metadata).
    /// OmitDefaultValues removes *some* redundancy when combined with WriteTypeNames.
    /// </summary>
    public static readonly AcToonSerializerOptions DataOnly = new()
    {
        Mode = ToonSerializationMode.DataOnly,
        UseMeta = false,
        UseIndentation = true,
        OmitDefaultValues = true,
        WriteTypeNames = true
    };
    
    /// <summary>
    /// Compact configuration for minimal token usage.
    /// Uses arrays for objects and omits default values.
    /// </summary>
    public static readonly AcToonSerializerOptions Compact = new()
    {
        Mode = ToonSerializationMode.DataOnly,
        UseMeta = false,
        UseIndentation = false,
        OmitDefaultValues = true,
        WriteTypeNames = false,
        UseReferenceHandling = false
    };
    
    /// <summary>
    /// Verbose configuration for debugging and development
    /// </summary>
    public static readonly AcToonSerializerOptions Verbose = new()
    {
        Mode = ToonSerializationMode.Full,
        UseMeta = true,
        UseIndentation = true,
        UseInlineTypeHints = true,
        UseInlineComments = true,
        OmitDefaultValues = false,
        WriteTypeNames = true
    };
}
