/*
 * Treats Guid.Empty as missing; the nullable overload also returns true for null.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TaldeLix.Core.Extensions;

public static class GuidExtensions
{
    public static bool IsNullOrEmpty([NotNullWhen(false)] this Guid guid) => guid == Guid.Empty;
    public static bool IsNullOrEmpty([NotNullWhen(false)] this Guid? guid) => guid is null || guid == Guid.Empty;
}
