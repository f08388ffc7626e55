/*
 * Three helpers for another modal: a DxTagBox for several values, a DxDateEdit and a wide
 * DxComboBox, each opened, given its parameters and closed, with the generic arguments inferred
 * from the values. The #line hidden directive keeps a debugger from stepping into these lines. The
 * names repeat those of the measuring-in modal but live in a separate namespace, and some
 * signatures differ, so calls cannot simply be moved between the two.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Pages.MeasuringOut
{
    #line hidden
    internal static partial class TypeInference
    {
        /// <summary>
        /// This helper matches the measuring-in tag box helper parameter for parameter: data, null
        /// text, clear-button mode, CSS class and a two-way bound values sequence.
        /// </summary>
        public static void CreateDxTagBox_1<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::DevExpress.Blazor.DataEditorClearButtonDisplayMode __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.Collections.Generic.IEnumerable<TValue> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.IEnumerable<TValue>> __arg5, int __seq6, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.IEnumerable<TValue>>> __arg6)
        {
        // The component frame uses the caller's seq, while each parameter uses its own supplied
        // number.
        __builder.OpenComponent<global::DevExpress.Blazor.DxTagBox<TData, TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", __arg0);
        __builder.AddComponentParameter(__seq1, "NullText", __arg1);
        __builder.AddComponentParameter(__seq2, "ClearButtonDisplayMode", __arg2);
        __builder.AddComponentParameter(__seq3, "CssClass", __arg3);
        __builder.AddComponentParameter(__seq4, "Values", __arg4);
        __builder.AddComponentParameter(__seq5, "ValuesChanged", __arg5);
        __builder.AddComponentParameter(__seq6, "ValuesExpression", __arg6);
        __builder.CloseComponent();
        }
        /// <summary>
        /// Unlike its measuring-in namesake, this date editor takes no CssClass, so every later
        /// argument sits one position earlier: __arg2 is the Date and __arg3 the disabled-date
        /// Action.
        /// </summary>
        public static void CreateDxDateEdit_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, T __arg2, int __seq3, global::System.Action<global::DevExpress.Blazor.CalendarCustomDisabledDateEventArgs> __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg4, int __seq5, global::System.String __arg5, int __seq6, global::DevExpress.Blazor.DatePickerDisplayMode __arg6, int __seq7, global::Microsoft.AspNetCore.Components.RenderFragment<global::System.DateTime> __arg7)
        {
        __builder.OpenComponent<global::DevExpress.Blazor.DxDateEdit<T>>(seq);
        __builder.AddComponentParameter(__seq0, "DisplayFormat", __arg0);
        __builder.AddComponentParameter(__seq1, "Format", __arg1);
        // T is inferred from Date and must equal the type carried by DateChanged, so a nullable
        // date needs a nullable-date callback.
        __builder.AddComponentParameter(__seq2, "Date", __arg2);
        __builder.AddComponentParameter(__seq3, "CustomDisabledDate", __arg3);
        __builder.AddComponentParameter(__seq4, "DateChanged", __arg4);
        __builder.AddComponentParameter(__seq5, "InputId", __arg5);
        __builder.AddComponentParameter(__seq6, "PickerDisplayMode", __arg6);
        // DayCellTemplate gets a DateTime context, whatever T is.
        __builder.AddComponentParameter(__seq7, "DayCellTemplate", __arg7);
        __builder.CloseComponent();
        }
        /// <summary>
        /// This takes the same parameters as the measuring-in _3 combo box, except that
        /// DropDownBodyCssClass comes fifth, right after CssClass, instead of after
        /// ShowDropDownButton. Those two strings are adjacent here, so swapping them at a call site
        /// compiles unnoticed.
        /// </summary>
        public static void CreateDxComboBox_2<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.String __arg5, int __seq6, global::DevExpress.Blazor.ListSearchMode __arg6, int __seq7, global::DevExpress.Blazor.ListSearchFilterCondition __arg7, int __seq8, global::DevExpress.Blazor.ListSearchTextParseMode __arg8, int __seq9, global::DevExpress.Blazor.DataEditorClearButtonDisplayMode __arg9, int __seq10, global::DevExpress.Blazor.DropDownTriggerMode __arg10, int __seq11, global::DevExpress.Blazor.ListRenderMode __arg11, int __seq12, global::System.Boolean __arg12, int __seq13, global::Microsoft.AspNetCore.Components.EventCallback<global::DevExpress.Blazor.SelectedDataItemChangedEventArgs<TData>> __arg13, int __seq14, global::System.String __arg14, int __seq15, TValue __arg15, int __seq16, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg16, int __seq17, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg17, int __seq18, global::Microsoft.AspNetCore.Components.RenderFragment<global::DevExpress.Blazor.ComboBoxItemDisplayTemplateContext<TData>> __arg18, int __seq19, global::Microsoft.AspNetCore.Components.RenderFragment __arg19)
        {
        __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
        __builder.AddComponentParameter(__seq0, "Data", __arg0);
        __builder.AddComponentParameter(__seq1, "Text", __arg1);
        __builder.AddComponentParameter(__seq2, "ValueFieldName", __arg2);
        __builder.AddComponentParameter(__seq3, "TextFieldName", __arg3);
        __builder.AddComponentParameter(__seq4, "CssClass", __arg4);
        __builder.AddComponentParameter(__seq5, "DropDownBodyCssClass", __arg5);
        __builder.AddComponentParameter(__seq6, "SearchMode", __arg6);
        __builder.AddComponentParameter(__seq7, "SearchFilterCondition", __arg7);
        __builder.AddComponentParameter(__seq8, "SearchTextParseMode", __arg8);
        __builder.AddComponentParameter(__seq9, "ClearButtonDisplayMode", __arg9);
        __builder.AddComponentParameter(__seq10, "DropDownTriggerMode", __arg10);
        __builder.AddComponentParameter(__seq11, "ListRenderMode", __arg11);
        __builder.AddComponentParameter(__seq12, "ShowDropDownButton", __arg12);
        // SelectedDataItemChanged is typed on TData and ValueChanged on TValue; passing both lets
        // the page handle the data item and the bound value separately.
        __builder.AddComponentParameter(__seq13, "SelectedDataItemChanged", __arg13);
        __builder.AddComponentParameter(__seq14, "InputId", __arg14);
        __builder.AddComponentParameter(__seq15, "Value", __arg15);
        __builder.AddComponentParameter(__seq16, "ValueChanged", __arg16);
        // ValueExpression names the member behind Value for edit-form validation; it should point
        // at the same member whose value __arg15 carries.
        __builder.AddComponentParameter(__seq17, "ValueExpression", __arg17);
        __builder.AddComponentParameter(__seq18, "ItemDisplayTemplate", __arg18);
        // Buttons takes a context-free RenderFragment, unlike ItemDisplayTemplate, which receives
        // a per-item context typed on TData.
        __builder.AddComponentParameter(__seq19, "Buttons", __arg19);
        __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
