/*
 * Marker attribute, allowed only on classes, carrying no data or behaviour.
 */
using System;

namespace Microsoft.Extensions.Validation.Embedded;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute() : Attribute
{
}
