using System;

namespace TaldeLix.Core.Helpers;

/// <summary>
/// Value for caching ID type information
/// </summary>
public readonly struct IdTypeInfo
{
    /// <summary>
    /// Cached result of an ID-type check, so the lookup does not have to be repeated.
    /// </summary>
    public readonly bool IsId;
    public readonly Type? IdType;
    
    public IdTypeInfo(bool isId, Type? idType)
    {
        IsId = isId;
        IdType = idType;
    }
    
    /// <summary>
    /// Deconstruct for tuple-like usage: var (isId, idType) = cachedInfo;
    /// </summary>
    public void Deconstruct(out bool isId, out Type? idType)
    {
        isId = IsId;
        idType = IdType;
    }
}
