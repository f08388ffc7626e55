namespace TaldeLix.Core.Consts;

/// <summary>
/// Shared base of the constant classes of the libraries built on TaldeLix.Core.
/// </summary>
public abstract class AcConst
{
}
