/*
 * Wraps a render fragment in a CascadingValue<TValue> and lets C# infer TValue from the value
 * passed, so descendants that take a cascading parameter of that type receive it. The class is not
 * partial, so this is its only helper.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Layout.MainLayout
{
    internal static class TypeInference
    {
        public static void CreateCascadingValue_0<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment __arg1)
        {
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.CascadingValue<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Value", __arg0);
            __builder.AddComponentParameter(__seq1, "ChildContent", __arg1);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
