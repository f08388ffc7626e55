using System;

namespace TaldeLix.Core.Serializers.Binaries
{
    /// <summary>
    /// Exception thrown when deserialization encounters invalid or corrupted data.
    /// </summary>
    public class AcBinaryDeserializationException : Exception
    {
        /// <summary>
        /// Gets the reader position where the error occurred.
        /// </summary>
        public int Position { get; }
        
        /// <summary>
        /// Gets the type being deserialized when the error occurred (if known).
        /// </summary>
        public Type TargetType { get; }
        
        /// <summary>
        /// Initializes a new instance of <see cref="AcBinaryDeserializationException"/>.
        /// </summary>
        public AcBinaryDeserializationException(string message, int position = 0, Type targetType = null, Exception innerException = null)
            : base(message, innerException)
        {
            // Position defaults to 0 when the caller omits it, so a value of 0 does not prove the
            // error happened at the start of the input.
            Position = position;
            // TargetType may be null when the failing type is unknown; handlers must check before
            // using it.
            TargetType = targetType;
        }
    }
}
