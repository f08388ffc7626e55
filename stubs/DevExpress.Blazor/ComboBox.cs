// Stand-in for the UI component vendor's Blazor library: the combo box and tag box as plain selects
// over Data.
using System.Linq.Expressions;
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

/// <summary>
/// A select over Data showing TextFieldName. Choosing an item sets Value to the item's
/// ValueFieldName (or to the item itself when the item is a TValue) and raises ValueChanged, then
/// SelectedDataItemChanged. The search and drop-down settings have no effect on a plain select.
/// </summary>
public class DxComboBox<TData, TValue> : DxEditorBase
{
    [Parameter] public IEnumerable<TData>? Data { get; set; }
    [Parameter] public string? ValueFieldName { get; set; }
    [Parameter] public string? TextFieldName { get; set; }
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public Expression<Func<TValue>>? ValueExpression { get; set; }
    [Parameter] public EventCallback<SelectedDataItemChangedEventArgs<TData>> SelectedDataItemChanged { get; set; }
    [Parameter] public RenderFragment<ComboBoxItemDisplayTemplateContext<TData>>? ItemDisplayTemplate { get; set; }
    [Parameter] public RenderFragment? Buttons { get; set; }
    [Parameter] public string? DropDownCssClass { get; set; }
    [Parameter] public string? DropDownBodyCssClass { get; set; }
    [Parameter] public bool AllowUserInput { get; set; }
    [Parameter] public DropDownTriggerMode DropDownTriggerMode { get; set; }
    [Parameter] public ListRenderMode ListRenderMode { get; set; }
    [Parameter] public ListSearchMode SearchMode { get; set; }
    [Parameter] public ListSearchMode ListSearchMode { get; set; }
    [Parameter] public ListSearchFilterCondition SearchFilterCondition { get; set; }
    [Parameter] public ListSearchFilterCondition ListSearchFilterCondition { get; set; }
    [Parameter] public ListSearchTextParseMode SearchTextParseMode { get; set; }
    [Parameter] public ListSearchTextParseMode ListSearchTextParseMode { get; set; }

    object? ValueOf(object? item) => item is TValue ? item : DxInput.GetValue(item, ValueFieldName);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var items = (Data ?? []).Cast<object?>().ToList();
        builder.OpenElement(0, "span");
        DxInput.Select(builder, 1, this, items, TextFieldName, item => Equals(ValueOf(item), Value), SelectAsync, Enabled,
            InputAttributes(), NullText, template: item => ItemDisplayTemplate?.Invoke(
                new((TData)item!, DxInput.GetValue(item, TextFieldName)?.ToString())), capture: e => Element = e);
        builder.AddContent(2, Buttons);
        builder.CloseElement();

        async Task SelectAsync(int[] chosen)
        {
            var item = chosen.Length > 0 ? (TData)items[chosen[0]]! : default;
            Value = ValueOf(item) is TValue value ? value : default!;
            await ValueChanged.InvokeAsync(Value);
            await SelectedDataItemChanged.InvokeAsync(new(item!));
        }
    }
}

public record SelectedDataItemChangedEventArgs<T>(T DataItem);

public record ComboBoxItemDisplayTemplateContext<T>(T DataItem, string? DisplayText);

/// <summary>A multiple select over Data; Values are the chosen items.</summary>
public class DxTagBox<TData, TValue> : DxEditorBase
{
    [Parameter] public IEnumerable<TData>? Data { get; set; }
    [Parameter] public IEnumerable<TValue>? Values { get; set; }
    [Parameter] public EventCallback<IEnumerable<TValue>> ValuesChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var items = (Data ?? []).Cast<object?>().ToList();
        DxInput.Select(builder, 0, this, items, null, item => Values?.Cast<object>().Contains(item) == true, chosen =>
        {
            Values = chosen.Select(i => (TValue)items[i]!).ToList();
            return ValuesChanged.InvokeAsync(Values);
        }, Enabled, InputAttributes(), NullText, true, capture: e => Element = e);
    }
}

/// <summary>A column of a combo box's drop-down list; a plain select shows only TextFieldName.</summary>
public class DxListEditorColumn : DxComponentBase
{
    [Parameter] public string? FieldName { get; set; }
}
