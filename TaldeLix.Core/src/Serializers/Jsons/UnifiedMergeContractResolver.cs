/*
 * Decides how Json.NET treats each property during a merge-populate. Collections of primitives get
 * reference tracking turned off. Plain collections, and those marked with
 * JsonNoMergeCollectionAttribute, are replaced wholesale. Collections of Id-bearing objects are
 * routed through IdAwareCollectionMergeConverter, with the existing instance reused. Per-member
 * decisions are computed once by CreatePropertyConfig and cached by MemberInfo.
 */
using TaldeLix.Core.Helpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TaldeLix.Core.Serializers.Jsons;

public class UnifiedMergeContractResolver : DefaultContractResolver
{
    /// <summary>
    /// One converter instance per (element type, Id type) pair, shared by every property with that
    /// pair.
    /// </summary>
    private static readonly ConcurrentDictionary<(Type, Type), JsonConverter> CollectionConverterCache = new();
    private static readonly ConcurrentDictionary<MemberInfo, bool> NoMergeAttributeCache = new();

    /// <summary>
    /// Keyed only by MemberInfo, so the analysis kept for a member uses the property type passed on
    /// its first call.
    /// </summary>
    private static readonly ConcurrentDictionary<MemberInfo, CachedPropertyConfig> PropertyConfigCache = new();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool HasNoMergeAttribute(MemberInfo member) =>
        NoMergeAttributeCache.GetOrAdd(member, m => m.GetCustomAttribute<JsonNoMergeCollectionAttribute>() != null);

    protected override JsonArrayContract CreateArrayContract(Type objectType)
    {
        var contract = base.CreateArrayContract(objectType);
        // Turning off reference flags for primitive-element arrays means they are not read or
        // written with reference metadata.
        if (JsonUtilities.IsPrimitiveElementCollection(objectType))
        {
            contract.ItemIsReference = false;
            contract.IsReference = false;
        }
        return contract;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);
        var type = property.PropertyType;
        if (type == null) return property;

        var config = GetOrCreatePropertyConfigRef(member, type);

        // Checked first, so a collection of primitives never reaches the Replace or converter
        // branches below.
        if (config.IsPrimitiveElementCollection)
        {
            property.ItemIsReference = false;
            property.IsReference = false;
            return property;
        }

        // Replace makes Json.NET build a new collection instead of adding into the current one, so
        // old elements are discarded.
        if (config.IsCollection && (!config.IsIdCollection || config.IsExcludedFromMerge))
        {
            property.ObjectCreationHandling = ObjectCreationHandling.Replace;
            return property;
        }

        if (config.IsIdCollection && config.IdType != null && config.ElementType != null && !config.IsPrimitiveElement)
        {
            property.Converter = CollectionConverterCache.GetOrAdd(
                (config.ElementType, config.IdType),
                k => (JsonConverter)Activator.CreateInstance(typeof(IdAwareCollectionMergeConverter<,>).MakeGenericType(k.Item1, k.Item2))!);

            // Reuse makes Json.NET pass the current collection as existingValue, which the
            // converter then merges into by Id.
            property.ObjectCreationHandling = ObjectCreationHandling.Reuse;
            return property;
        }

        return property;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static CachedPropertyConfig GetOrCreatePropertyConfigRef(MemberInfo member, Type propertyType) =>
        PropertyConfigCache.GetOrAdd(member, _ => CreatePropertyConfig(member, propertyType));

    private static CachedPropertyConfig CreatePropertyConfig(MemberInfo member, Type propertyType)
    {
        var config = new CachedPropertyConfig
        {
            IsPrimitiveElementCollection = JsonUtilities.IsPrimitiveElementCollection(in propertyType),
            IsExcludedFromMerge = HasNoMergeAttribute(member),
            IsCollection = JsonUtilities.IsGenericCollectionType(propertyType)
        };

        // Element and Id info are looked up only for generic collections; for other types those
        // fields stay null and IsIdCollection stays false.
        if (config.IsCollection)
        {
            config.ElementType = JsonUtilities.GetCollectionElementType(propertyType);
            if (config.ElementType != null)
            {
                var (isId, idType) = JsonUtilities.GetIdInfo(config.ElementType);
                if (isId && idType != null)
                {
                    config.IsIdCollection = true;
                    config.IdType = idType;
                }
                config.IsPrimitiveElement = JsonUtilities.IsPrimitiveOrString(config.ElementType);
            }
        }

        return config;
    }

    private sealed class CachedPropertyConfig
    {
        public bool IsPrimitiveElementCollection { get; set; }
        public bool IsExcludedFromMerge { get; set; }
        public bool IsCollection { get; set; }
        public bool IsIdCollection { get; set; }
        public Type? ElementType { get; set; }
        public Type? IdType { get; set; }
        public bool IsPrimitiveElement { get; set; }
    }
}
