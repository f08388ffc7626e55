// Stand-in for the UI component vendor's Blazor library: the base class of its components.
using Microsoft.AspNetCore.Components;

namespace DevExpress.Blazor.Base;

/// <summary>
/// Parameters pass through SetParametersAsyncCore, so a derived component can act before or after
/// they are applied.
/// </summary>
public abstract class DxComponentBase : ComponentBase
{
    public override Task SetParametersAsync(ParameterView parameters) => SetParametersAsyncCore(parameters);

    protected virtual Task SetParametersAsyncCore(ParameterView parameters) => base.SetParametersAsync(parameters);
}
