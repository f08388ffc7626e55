/*
 * Turns an int constant value into a label that names the matching int constant of a class,
 * caching each class's value-to-name table under its simple name. The generic lookup reflects and
 * fills the cache on first use. The string lookup only reads the cache, so it returns the fallback
 * label until the generic form has run for that type.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using TaldeLix.Utils.Extensions;

namespace TaldeLix.Core.Helpers;

public sealed class ConstHelper
{
    private static readonly Dictionary<string, Dictionary<int, string>> ObjectsByNamesByValue = new();

    public static string NameByValue<T>(int value) where T : class => GetNameByValue(GetNamesByType(typeof(T).Name) ?? FillNames<T>(), value);
    public static string NameByValue(string typeName, int value) => GetNameByValue(GetNamesByType(typeName), value);

    private static string GetNameByValue(IReadOnlyDictionary<int, string>? namesByValue, int value)
    {
        return namesByValue != null && namesByValue.TryGetValue(value, out var name) ? $"tag: {name}_{value}" : $"..._{value}";
    }

    private static Dictionary<int,string>? GetNamesByType(string typeName)
    {
        lock (ObjectsByNamesByValue)
        {
            // An empty table counts as missing, so a class with no int constants is reflected
            // again on every generic call.
            if (ObjectsByNamesByValue.TryGetValue(typeName, out var namesByValue) && namesByValue.Count > 0) return namesByValue;
        }

        return null;
    }

    private static Dictionary<int, string> FillNames<T>() where T : class
    {
        var type = typeof(T);
        var namesByValue = new Dictionary<int, string>();

        lock (ObjectsByNamesByValue)
        {
            foreach (var fieldInfo in type.GetFields().Where(x => (x.Attributes & FieldAttributes.Literal) != 0 && x.FieldType == typeof(int)))
            {
                namesByValue[(int)fieldInfo.GetValue(null)!] = fieldInfo.Name;
            }

            ObjectsByNamesByValue[type.Name] = namesByValue;
        }

        return namesByValue;
    }
}
