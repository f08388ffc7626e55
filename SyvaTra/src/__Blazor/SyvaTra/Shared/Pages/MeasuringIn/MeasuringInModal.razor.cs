/*
 * Four helpers for one modal's form controls: a DevExpress DxTagBox for picking several values, a
 * DxDateEdit for a date, and two DxComboBox variants for single values. Each helper opens its
 * component, sets parameters from paired sequence numbers and values, and closes it, with C#
 * inferring the generic arguments from the values given. They extend the same partial
 * TypeInference class as the measuring-in cart helper, so method names, including their numeric
 * suffixes, must stay unique across both pieces.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Pages.MeasuringIn
{
    internal static partial class TypeInference
    {
        /// <summary>
        /// TValue is inferred from the element type of the values collection and TData from the
        /// data. With a string list as data and a List&lt;int&gt; as values, the tag box becomes
        /// DxTagBox&lt;string, int&gt;.
        /// </summary>
        public static void CreateDxTagBox_1<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::DevExpress.Blazor.DataEditorClearButtonDisplayMode __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.Collections.Generic.IEnumerable<TValue> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<global::System.Collections.Generic.IEnumerable<TValue>> __arg5, int __seq6, global::System.Linq.Expressions.Expression<global::System.Func<global::System.Collections.Generic.IEnumerable<TValue>>> __arg6)
        {
            // No argument is checked here: a null data list or template is forwarded to the
            // component as it is.
            __builder.OpenComponent<global::DevExpress.Blazor.DxTagBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "NullText", __arg1);
            __builder.AddComponentParameter(__seq2, "ClearButtonDisplayMode", __arg2);
            __builder.AddComponentParameter(__seq3, "CssClass", __arg3);
            // Values, ValuesChanged and ValuesExpression are the multi-value form of two-way
            // binding: the change callback carries a whole IEnumerable<TValue>, not a single item.
            __builder.AddComponentParameter(__seq4, "Values", __arg4);
            __builder.AddComponentParameter(__seq5, "ValuesChanged", __arg5);
            __builder.AddComponentParameter(__seq6, "ValuesExpression", __arg6);
            __builder.CloseComponent();
        }
        /// <summary>
        /// T is taken from the Date argument, so a DateTime or a nullable DateTime yields a
        /// matching DxDateEdit&lt;T&gt; whose DateChanged callback carries the same type.
        /// </summary>
        public static void CreateDxDateEdit_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.String __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, T __arg3, int __seq4, global::System.Action<global::DevExpress.Blazor.CalendarCustomDisabledDateEventArgs> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg5, int __seq6, global::System.String __arg6, int __seq7, global::DevExpress.Blazor.DatePickerDisplayMode __arg7, int __seq8, global::Microsoft.AspNetCore.Components.RenderFragment<global::System.DateTime> __arg8)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxDateEdit<T>>(seq);
            __builder.AddComponentParameter(__seq0, "CssClass", __arg0);
            __builder.AddComponentParameter(__seq1, "DisplayFormat", __arg1);
            __builder.AddComponentParameter(__seq2, "Format", __arg2);
            __builder.AddComponentParameter(__seq3, "Date", __arg3);
            // CustomDisabledDate is a plain Action taking DevExpress event args, not an
            // EventCallback, so invoking it does not re-render the page that supplies it.
            __builder.AddComponentParameter(__seq4, "CustomDisabledDate", __arg4);
            __builder.AddComponentParameter(__seq5, "DateChanged", __arg5);
            __builder.AddComponentParameter(__seq6, "InputId", __arg6);
            __builder.AddComponentParameter(__seq7, "PickerDisplayMode", __arg7);
            // DayCellTemplate receives a DateTime as its context, whatever T is.
            __builder.AddComponentParameter(__seq8, "DayCellTemplate", __arg8);
            __builder.CloseComponent();
        }
        /// <summary>
        /// This variant adds Text, ValueFieldName and a SelectedDataItemChanged callback typed on
        /// TData to the basic combo box parameters.
        /// </summary>
        public static void CreateDxComboBox_2<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, global::System.String __arg5, int __seq6, global::Microsoft.AspNetCore.Components.EventCallback<global::DevExpress.Blazor.SelectedDataItemChangedEventArgs<TData>> __arg6, int __seq7, global::System.String __arg7, int __seq8, TValue __arg8, int __seq9, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg9, int __seq10, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg10, int __seq11, global::Microsoft.AspNetCore.Components.RenderFragment<global::DevExpress.Blazor.ComboBoxItemDisplayTemplateContext<TData>> __arg11)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "Text", __arg1);
            __builder.AddComponentParameter(__seq2, "ValueFieldName", __arg2);
            __builder.AddComponentParameter(__seq3, "TextFieldName", __arg3);
            __builder.AddComponentParameter(__seq4, "CssClass", __arg4);
            __builder.AddComponentParameter(__seq5, "DropDownBodyCssClass", __arg5);
            // SelectedDataItemChanged carries args built on TData while ValueChanged carries
            // TValue. The two type arguments may differ, for instance a record type as TData and
            // an int as TValue.
            __builder.AddComponentParameter(__seq6, "SelectedDataItemChanged", __arg6);
            __builder.AddComponentParameter(__seq7, "InputId", __arg7);
            __builder.AddComponentParameter(__seq8, "Value", __arg8);
            __builder.AddComponentParameter(__seq9, "ValueChanged", __arg9);
            __builder.AddComponentParameter(__seq10, "ValueExpression", __arg10);
            __builder.AddComponentParameter(__seq11, "ItemDisplayTemplate", __arg11);
            __builder.CloseComponent();
        }
        /// <summary>
        /// The widest combo box variant. Beyond the _2 parameters it sets search mode, filter
        /// condition and text parsing, clear-button, drop-down trigger and list render modes,
        /// drop-down button visibility, and a Buttons fragment. Arguments are positional, so
        /// __arg12 here is DropDownBodyCssClass and not the fifth string as in _2; swapping two
        /// strings of the same type compiles silently.
        /// </summary>
        public static void CreateDxComboBox_3<TData, TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TData> __arg0, int __seq1, global::System.String __arg1, int __seq2, global::System.String __arg2, int __seq3, global::System.String __arg3, int __seq4, global::System.String __arg4, int __seq5, global::DevExpress.Blazor.ListSearchMode __arg5, int __seq6, global::DevExpress.Blazor.ListSearchFilterCondition __arg6, int __seq7, global::DevExpress.Blazor.ListSearchTextParseMode __arg7, int __seq8, global::DevExpress.Blazor.DataEditorClearButtonDisplayMode __arg8, int __seq9, global::DevExpress.Blazor.DropDownTriggerMode __arg9, int __seq10, global::DevExpress.Blazor.ListRenderMode __arg10, int __seq11, global::System.Boolean __arg11, int __seq12, global::System.String __arg12, int __seq13, global::Microsoft.AspNetCore.Components.EventCallback<global::DevExpress.Blazor.SelectedDataItemChangedEventArgs<TData>> __arg13, int __seq14, global::System.String __arg14, int __seq15, TValue __arg15, int __seq16, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg16, int __seq17, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg17, int __seq18, global::Microsoft.AspNetCore.Components.RenderFragment<global::DevExpress.Blazor.ComboBoxItemDisplayTemplateContext<TData>> __arg18, int __seq19, global::Microsoft.AspNetCore.Components.RenderFragment __arg19)
        {
            __builder.OpenComponent<global::DevExpress.Blazor.DxComboBox<TData, TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "Text", __arg1);
            __builder.AddComponentParameter(__seq2, "ValueFieldName", __arg2);
            __builder.AddComponentParameter(__seq3, "TextFieldName", __arg3);
            __builder.AddComponentParameter(__seq4, "CssClass", __arg4);
            __builder.AddComponentParameter(__seq5, "SearchMode", __arg5);
            __builder.AddComponentParameter(__seq6, "SearchFilterCondition", __arg6);
            __builder.AddComponentParameter(__seq7, "SearchTextParseMode", __arg7);
            __builder.AddComponentParameter(__seq8, "ClearButtonDisplayMode", __arg8);
            __builder.AddComponentParameter(__seq9, "DropDownTriggerMode", __arg9);
            __builder.AddComponentParameter(__seq10, "ListRenderMode", __arg10);
            __builder.AddComponentParameter(__seq11, "ShowDropDownButton", __arg11);
            __builder.AddComponentParameter(__seq12, "DropDownBodyCssClass", __arg12);
            __builder.AddComponentParameter(__seq13, "SelectedDataItemChanged", __arg13);
            __builder.AddComponentParameter(__seq14, "InputId", __arg14);
            // Value, ValueChanged and ValueExpression must describe the same bound member: the
            // value shown, the callback that writes a new one back, and the expression validation
            // uses to name it.
            __builder.AddComponentParameter(__seq15, "Value", __arg15);
            __builder.AddComponentParameter(__seq16, "ValueChanged", __arg16);
            __builder.AddComponentParameter(__seq17, "ValueExpression", __arg17);
            __builder.AddComponentParameter(__seq18, "ItemDisplayTemplate", __arg18);
            __builder.AddComponentParameter(__seq19, "Buttons", __arg19);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
