namespace TaldeLix.Core.Serializers.Binaries;

/// <summary>
/// Context passed to property filter delegate during serialization.
/// Contains current instance, property metadata, and value accessor.
/// </summary>
public readonly struct BinaryPropertyFilterContext
{
    private readonly object? _instance;
    /// <summary>
    /// May be null. GetValue then returns null, which looks the same as a property whose value is
    /// null.
    /// </summary>
    private readonly Func<object, object?>? _valueGetter;

    /// <summary>
    /// Creates a filter context for the given property.
    /// </summary>
    internal BinaryPropertyFilterContext(
        object? instance,
        Type declaringType,
        string propertyName,
        Type propertyType,
        Func<object, object?>? valueGetter)
    {
        _instance = instance;
        DeclaringType = declaringType;
        PropertyName = propertyName;
        PropertyType = propertyType;
        _valueGetter = valueGetter;
    }

    /// <summary>Type that declares this property.</summary>
    public Type DeclaringType { get; }

    /// <summary>Property name.</summary>
    public string PropertyName { get; }

    /// <summary>Property type.</summary>
    public Type PropertyType { get; }

    /// <summary>Instance being serialized. Null during metadata collection phase.</summary>
    public object? Instance => _instance;

    /// <summary>
    /// True during metadata collection phase (type metadata scanning).
    /// Filter should return true during this phase to preserve property in metadata.
    /// </summary>
    public bool IsMetadataPhase => _instance is null;

    /// <summary>
    /// Gets property value from instance. Returns null during metadata phase.
    /// Uses cached getter - no reflection overhead.
    /// </summary>
    public object? GetValue() => _instance == null || _valueGetter == null
        ? null
        : _valueGetter(_instance);
}
