/*
 * Opens a DevExpress DxComboBox<TData, TValue> with its data, text and field names, styling, input
 * id, a two-way bound value and an item display template, inferring both type arguments from the
 * values passed. The ItemDisplayTemplate fragment takes a context typed on TData, which ties the
 * template to the same item type as the data.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Pages.Login
{
    internal static class TypeInference
    {
        public static void CreateDxComboBox_0<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.String __arg5, int __seq6, global::System.String __arg6, int __seq7, TValue __arg7, int __seq8, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg8, int __seq9, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg9, int __seq10, global::Microsoft.AspNetCore.Components.RenderFragment<global::DevExpress.Blazor.ComboBoxItemDisplayTemplateContext<TData>> __arg10)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "Text", __arg1);
            // ValueFieldName and TextFieldName are plain strings that name members of TData; a
            // wrong member name is not caught by the compiler.
            __builder.AddComponentParameter(__seq2, "ValueFieldName", __arg2);
            __builder.AddComponentParameter(__seq3, "TextFieldName", __arg3);
            __builder.AddComponentParameter(__seq4, "CssClass", __arg4);
            __builder.AddComponentParameter(__seq5, "DropDownBodyCssClass", __arg5);
            __builder.AddComponentParameter(__seq6, "InputId", __arg6);
            __builder.AddComponentParameter(__seq7, "Value", __arg7);
            __builder.AddComponentParameter(__seq8, "ValueChanged", __arg8);
            // ValueExpression lets edit-form validation locate the field that sits behind Value.
            __builder.AddComponentParameter(__seq9, "ValueExpression", __arg9);
            __builder.AddComponentParameter(__seq10, "ItemDisplayTemplate", __arg10);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
