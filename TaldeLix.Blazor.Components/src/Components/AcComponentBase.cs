using TaldeLix.Core.Loggers;
using DevExpress.Blazor.Base;

namespace TaldeLix.Blazor.Components.Components;

/// <summary>
/// UI komponensek alaposztálya. Minden komponens innen öröklődjön.
/// </summary>
public abstract class AcComponentBase : DxComponentBase
{

}
