using System;

namespace TaldeLix.Core.Serializers.Binaries
{
    /// <summary>
    /// Type information used when converting deserialized primitives to target types.
    /// </summary>
    internal sealed class TypeConversionInfo
    {
        /// <summary>
        /// This is the type conversion targets, separate from the requested type; the constructor
        /// stores whatever it is given without checks.
        /// </summary>
        public Type UnderlyingType { get; }
        public TypeCode TypeCode { get; }
        public bool IsEnum { get; }
        
        /// <summary>
        /// The three values are set once here and never change afterwards.
        /// </summary>
        public TypeConversionInfo(Type underlyingType, TypeCode typeCode, bool isEnum)
        {
            UnderlyingType = underlyingType;
            TypeCode = typeCode;
            IsEnum = isEnum;
        }
    }
}
