/*
 * Holds the serializer options and property metadata. Reference handling is on by default and the
 * maximum depth is 255, and the static presets build variants of these settings. A marker
 * attribute targets properties. CachedPropertyInfo filters properties the way the serializer's
 * metadata does and records whether a property, or the elements of its collection, is an id type.
 */
using TaldeLix.Core.Helpers;
using System.Collections.Concurrent;
using System.Text.Json;
using AttributeTargets = System.AttributeTargets;
using System.Reflection;

namespace TaldeLix.Core.Serializers.Jsons;

public abstract class AcSerializerOptions
{
    public abstract AcSerializerType SerializerType { get; init; }
    
    /// <summary>
    /// When true, Serialize runs the reference scan and emits $id/$ref.
    /// </summary>
    public bool UseReferenceHandling { get; init; } = true;
    public byte MaxDepth { get; init; } = 255;
}

public sealed class AcJsonSerializerOptions : AcSerializerOptions
{
    public static readonly AcJsonSerializerOptions Default = new();
    /// <summary>
    /// With depth 0 only the root object's scalar properties are written, and nested objects and
    /// collections become null.
    /// </summary>
    public static readonly AcJsonSerializerOptions ShallowCopy = new() { MaxDepth = 0, UseReferenceHandling = false };
    /// <summary>
    /// Each call returns a new instance, and reference handling stays on.
    /// </summary>
    public static AcJsonSerializerOptions WithMaxDepth(byte maxDepth) => new() { MaxDepth = maxDepth };
    public static AcJsonSerializerOptions WithoutReferenceHandling() => new() { UseReferenceHandling = false };
    
    public override AcSerializerType SerializerType { get; init; } = AcSerializerType.Json;
}

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
public sealed class JsonNoMergeCollectionAttribute : Attribute
{
    public JsonNoMergeCollectionAttribute() { }
}

public sealed class CachedPropertyInfo
{
    public PropertyInfo Property { get; }
    public string Name { get; }
    public Type PropertyType { get; }
    public bool IsIId { get; }
    public Type? IdType { get; }
    public bool IsIIdCollection { get; }
    public Type? CollectionElementType { get; }
    public Type? CollectionElementIdType { get; }
    public bool ShouldSkip { get; }

    public CachedPropertyInfo(PropertyInfo prop)
    {
        Property = prop;
        Name = prop.Name;
        PropertyType = prop.PropertyType;

        // Uses the same conditions as the serializer's own property filter: readable, not an
        // indexer, not ignored.
        ShouldSkip = !prop.CanRead || prop.GetIndexParameters().Length != 0 || JsonUtilities.HasJsonIgnoreAttribute(prop);

        if (ShouldSkip)
            return;

        var propType = PropertyType;
        var idInfo = JsonUtilities.GetIdInfo(propType);
        IsIId = idInfo.IsId;
        IdType = idInfo.IdType;

        // Element id info is looked up only for non-string enumerables that are not id types
        // themselves, and only when an element type can be found.
        if (!IsIId && typeof(System.Collections.IEnumerable).IsAssignableFrom(PropertyType) && PropertyType != JsonUtilities.StringType)
        {
            propType = PropertyType;
            CollectionElementType = JsonUtilities.GetCollectionElementType(propType);
            if (CollectionElementType is not null)
            {
                propType = CollectionElementType;
                var elementIdInfo = JsonUtilities.GetIdInfo(propType);
                IsIIdCollection = elementIdInfo.IsId;
                CollectionElementIdType = elementIdInfo.IdType;
            }
        }
    }
}
