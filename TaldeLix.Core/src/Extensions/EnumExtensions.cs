/*
 * Extension methods for enum values and their display metadata, with a private reflection lookup
 * of attributes on an enum member's field.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;


namespace TaldeLix.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Finds the public static field whose name equals ToString(). A value that is not a single
        /// named member, such as an undefined number or a flags combination, has no such field and
        /// yields null, as does a member without the attribute.
        /// </summary>
        private static TAttribute? GetAttributeOfType<TAttribute>(this Enum enumValue) where TAttribute : Attribute
        {
            var type = enumValue.GetType();
            var memInfo = type.GetField(enumValue.ToString(), BindingFlags.Static | BindingFlags.Public);

            if (memInfo == null) return default;

            var attributes = memInfo.GetCustomAttributes<TAttribute>(false);
            return attributes.FirstOrDefault();
        }

        public static string GetDisplayName2<T>(this T enumValue) where T : class
        {
            return string.Empty;
        }

        public static string GetDisplayName(this Enum enumValue)
        {
            return enumValue.GetDisplayAttribute().Name;
        }

        private static readonly ConcurrentDictionary<Type, Dictionary<string, DisplayAttribute>> DisplayNameCache = new ConcurrentDictionary<Type, Dictionary<string, DisplayAttribute>>();

        public static DisplayAttribute GetDisplayAttribute(this Enum enumValue)
        {
            return new DisplayAttribute();
        }
    }
}
