/*
 * Two helpers that each open a DevExpress DxComboBox<TData, TValue>, set its parameters in a fixed
 * order and hand the created instance back through a callback. Because TData and TValue appear in
 * the argument types, C# infers them: passing a List<string> as data and an int as value closes
 * the box as DxComboBox<string, int>. The _0 variant sets only data, text field, styling, input id
 * and a value with its change callback. The _1 variant also sets search, clear-button and
 * drop-down options plus a ValueExpression.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Components.StockTakings.StockTakingTemplate
{
    internal static partial class TypeInference
    {
        public static void CreateDxComboBox_0<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, TValue __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg6, int __seq7, global::System.Action<global::DevExpress.Blazor.DxComboBox<TData, TValue>> __arg7)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "TextFieldName", __arg1);
            __builder.AddComponentParameter(__seq2, "CssClass", __arg2);
            __builder.AddComponentParameter(__seq3, "DropDownBodyCssClass", __arg3);
            __builder.AddComponentParameter(__seq4, "InputId", __arg4);
            __builder.AddComponentParameter(__seq5, "Value", __arg5);
            __builder.AddComponentParameter(__seq6, "ValueChanged", __arg6);
            // The reference capture comes after every parameter because the render tree builder
            // accepts component parameters only directly after OpenComponent; adding one after
            // this frame would throw.
            __builder.AddComponentReferenceCapture(__seq7, (__value) => {
// The renderer passes the instance as object; the cast restores the closed generic type so the
// caller can keep a typed reference.
__arg7((global::DevExpress.Blazor.DxComboBox<TData, TValue>)(__value));
            }
            );
            __builder.CloseComponent();
        }
        /// <summary>
        /// Each __argN goes to the parameter named on its matching line; a misspelt parameter name
        /// is not caught by the compiler.
        /// </summary>
        public static void CreateDxComboBox_1<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, global::DevExpress.Blazor.ListSearchMode __arg5, int __seq6, global::DevExpress.Blazor.ListSearchFilterCondition __arg6, int __seq7, global::DevExpress.Blazor.ListSearchTextParseMode __arg7, int __seq8, global::DevExpress.Blazor.DataEditorClearButtonDisplayMode __arg8, int __seq9, global::DevExpress.Blazor.DropDownTriggerMode __arg9, int __seq10, TValue __arg10, int __seq11, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg11, int __seq12, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg12, int __seq13, global::System.Action<global::DevExpress.Blazor.DxComboBox<TData, TValue>> __arg13)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "TextFieldName", __arg1);
            __builder.AddComponentParameter(__seq2, "CssClass", __arg2);
            __builder.AddComponentParameter(__seq3, "DropDownBodyCssClass", __arg3);
            __builder.AddComponentParameter(__seq4, "InputId", __arg4);
            __builder.AddComponentParameter(__seq5, "SearchMode", __arg5);
            __builder.AddComponentParameter(__seq6, "SearchFilterCondition", __arg6);
            __builder.AddComponentParameter(__seq7, "SearchTextParseMode", __arg7);
            __builder.AddComponentParameter(__seq8, "ClearButtonDisplayMode", __arg8);
            __builder.AddComponentParameter(__seq9, "DropDownTriggerMode", __arg9);
            __builder.AddComponentParameter(__seq10, "Value", __arg10);
            __builder.AddComponentParameter(__seq11, "ValueChanged", __arg11);
            // Value, ValueChanged and ValueExpression form the usual Blazor two-way binding; the
            // expression identifies the bound member, which edit-form validation uses to find its
            // field.
            __builder.AddComponentParameter(__seq12, "ValueExpression", __arg12);
            // The same ordering rule as in the _0 variant applies: the capture must follow the
            // last parameter.
            __builder.AddComponentReferenceCapture(__seq13, (__value) => {
__arg13((global::DevExpress.Blazor.DxComboBox<TData, TValue>)(__value));
            }
            );
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
