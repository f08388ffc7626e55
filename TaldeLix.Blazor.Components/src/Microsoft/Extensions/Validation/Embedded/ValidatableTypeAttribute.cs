using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Validation;

namespace Microsoft.Extensions.Validation.Embedded
{
    /// <summary>
    /// Generated marker attribute for validatable types.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>For internal use by validation infrastructure.</b> Do not use directly.
    /// </para>
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class)]
    [SuppressMessage("Major Code Smell", "S2094:Classes should not be empty", Justification = "This is a marker attribute to identify validatable types during source generation.")]
    internal sealed class ValidatableTypeAttribute : Attribute
    {
        /// <summary>Initializes a new instance of the <see cref="ValidatableTypeAttribute"/> class.</summary>
        public ValidatableTypeAttribute() { }
    }
}
