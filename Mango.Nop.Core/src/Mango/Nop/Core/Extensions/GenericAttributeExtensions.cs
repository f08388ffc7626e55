/*
 * Reads typed values by key from nopCommerce GenericAttribute sets and adds new attributes to a
 * collection. GetValueOrDefault and TryGetValue both build on GetValueOrNull, which treats a
 * missing or blank value as absent and otherwise converts the stored string with To<TValue>.
 */
using TaldeLix.Utils.Extensions;
using Mango.Nop.Core.Utils;

using Nop.Core.Domain.Common;
using System.Diagnostics.CodeAnalysis;

namespace Mango.Nop.Core.Extensions;

public static class GenericAttributeExtensions
{
    public static TValue? GetValueOrNull<TValue>(this IEnumerable<GenericAttribute> src, string key) where TValue : struct
    {
        // Only Key is compared, not KeyGroup or StoreId, so callers pass an already filtered set;
        // SingleOrDefault throws if two attributes share the key.
        var ga = src.SingleOrDefault(x => x.Key == key);
        return ga == null || ga.Value.IsNullOrWhiteSpace() ? null : ga.Value.To<TValue>();
    }

    public static TValue GetValueOrDefault<TValue>(this IEnumerable<GenericAttribute> src, string key, TValue defaultValue = default) where TValue : struct
    {
        var valueOrNull = GetValueOrNull<TValue>(src, key);
        // Example: with no attribute for the key, GetValueOrNull returns null and defaultValue
        // comes back, 0 for int when the argument is omitted.
        return valueOrNull == null ? defaultValue : valueOrNull.To<TValue>();
    }

    public static bool TryGetValue<TValue>(this IEnumerable<GenericAttribute> src, string key, [NotNullWhen(true)] out TValue? value) where TValue : struct
    {
        value = null;
        var valueOrNull = GetValueOrNull<TValue>(src, key);
        if (valueOrNull == null) return false;

        value = valueOrNull.To<TValue>();
        return true;
    }
    
    /// <summary>
    /// Stamps the time in UTC, adds the attribute to src and returns that same instance.
    /// </summary>
    public static GenericAttribute AddNewGenericAttribute(this ICollection<GenericAttribute> src, string keyGroup, string key, string value, int entityId, int storeId)
    {
        var newEa = new GenericAttribute()
        {
            KeyGroup = keyGroup,
            Key = key,
            Value = value,
            EntityId = entityId,
            StoreId = storeId,
            CreatedOrUpdatedDateUTC = DateTime.UtcNow,
        };
        
        src.Add(newEa);

        return newEa;
    }
}
