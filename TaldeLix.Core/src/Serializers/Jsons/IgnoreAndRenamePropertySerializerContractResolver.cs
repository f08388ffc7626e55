/*
 * Json.NET contract resolver that lets callers register, per declaring type, property names to
 * skip, an allow-list of names to keep, and renames. CreateProperty applies these rules as
 * Json.NET builds each property. Make registrations before a type is first serialized, because
 * DefaultContractResolver caches a contract once it has been created.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TaldeLix.Core.Serializers.Jsons;

public class IgnoreAndRenamePropertySerializerContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Keys are the property's declaring type. Names are the JSON names as the base resolver
    /// produced them, compared ordinally.
    /// </summary>
    private readonly Dictionary<Type, HashSet<string>> _ignores = [];
    private readonly Dictionary<Type, HashSet<string>> _includes = [];
    private readonly Dictionary<Type, Dictionary<string, string>> _renames = [];

    public void IgnoreProperty(Type type, params string[] jsonPropertyNames)
    {
        if (!_ignores.TryGetValue(type, out var hash))
        {
            hash = new HashSet<string>(StringComparer.Ordinal);
            _ignores[type] = hash;
        }

        foreach (var propertyName in jsonPropertyNames)
            hash.Add(propertyName);
    }

    /// <summary>
    /// Sadece belirli property'leri serialize et (JsonIgnoreAttribute yerine)
    /// </summary>
    public void IncludesProperty(Type type, params string[] jsonPropertyNames)
    {
        if (!_includes.TryGetValue(type, out var hash))
        {
            hash = new HashSet<string>(StringComparer.Ordinal);
            _includes[type] = hash;
        }

        foreach (var propertyName in jsonPropertyNames)
            hash.Add(propertyName);
    }

    public void RenameProperty(Type type, string propertyName, string newJsonPropertyName)
    {
        if (!_renames.TryGetValue(type, out var hash))
        {
            hash = new Dictionary<string, string>(StringComparer.Ordinal);
            _renames[type] = hash;
        }

        // A second rename of the same name overwrites the first.
        hash[propertyName] = newJsonPropertyName;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        // Lookups use the base resolver's JSON name, so an attribute-given name must be registered
        // rather than the CLR name.
        var property = base.CreateProperty(member, memberSerialization);

        // Ignore if explicitly ignored OR if includes list exists and this property is NOT in it
        if (IsIgnored(property.DeclaringType, property.PropertyName) || !IsIncluded(property.DeclaringType, property.PropertyName))
        {
            property.ShouldSerialize = _ => false;
            property.Ignored = true;
        }

        // The rename is looked up by the pre-rename name, and it also applies to properties
        // ignored above.
        if (IsRenamed(property.DeclaringType, property.PropertyName, out var newJsonPropertyName))
            property.PropertyName = newJsonPropertyName;

        return property;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsIgnored(Type? type, string? name) =>
        type != null && name != null && _ignores.TryGetValue(type, out var hash) && hash.Contains(name);

    /// <summary>
    /// includes listesinde var mı kontrol et
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsIncluded(Type? type, string? name) =>
        _includes.Count == 0 || (type != null && name != null && (!_includes.TryGetValue(type, out var hash) || hash.Contains(name)));

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private bool IsRenamed(Type? type, string? name, out string? newName)
    {
        // Matching uses the declaring type only, so rules registered on a derived type do not
        // reach inherited base-class properties.
        if (type != null && name != null && _renames.TryGetValue(type, out var hash) && hash.TryGetValue(name, out newName))
            return true;

        newName = null;
        return false;
    }

}
