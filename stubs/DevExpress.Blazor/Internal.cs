// Stand-in for the UI component vendor's Blazor library: what its editors, grid and form layout
// share (plain inputs and selects bound both ways, property paths, the common editor parameters).
using System.ComponentModel;
using System.Globalization;
using DevExpress.Blazor.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor.Internal;

public static class DxInput
{
    /// <summary>Reads a property path such as "Customer.Company"; no path gives the item itself.</summary>
    public static object? GetValue(object? item, string? path)
    {
        if (!string.IsNullOrEmpty(path))
            foreach (var name in path.Split('.'))
                item = item?.GetType().GetProperty(name)?.GetValue(item);
        return item;
    }

    public static string? Format(object? value) => value switch
    {
        DateTime d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        DateOnly d => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value?.ToString()
    };

    /// <summary>
    /// Converts what an input sends ("12.5", "2024-05-01", true) to the bound type; an empty text
    /// gives the type's empty value (null, or 0 for a number that cannot be null).
    /// </summary>
    public static object? Parse(object? value, Type type)
    {
        var u = Nullable.GetUnderlyingType(type) ?? type;
        if (u.IsInstanceOfType(value)) return value;
        if (value is null or "") return u == type && type.IsValueType ? Activator.CreateInstance(type) : null;
        return TypeDescriptor.GetConverter(u).ConvertFromInvariantString(value.ToString()!);
    }

    static bool IsNumber(Type u) => u.IsPrimitive && u != typeof(bool) && u != typeof(char) || u == typeof(decimal);

    /// <summary>An input for a value of the given type: checkbox, date, number or text.</summary>
    public static void Input(RenderTreeBuilder b, int seq, object receiver, Type type, object? value, Func<object?, Task> changed,
        bool enabled = true, IEnumerable<KeyValuePair<string, object?>>? attributes = null, string tag = "input",
        string? inputType = null, string evt = "onchange", Action<ElementReference>? capture = null)
    {
        var u = Nullable.GetUnderlyingType(type) ?? type;
        b.OpenRegion(seq);
        b.OpenElement(0, tag);
        if (tag == "input")
        {
            inputType ??= u == typeof(bool) ? "checkbox" : u == typeof(DateTime) || u == typeof(DateOnly) ? "date" : IsNumber(u) ? "number" : "text";
            b.AddAttribute(1, "type", inputType);
            if (u == typeof(double) || u == typeof(decimal) || u == typeof(float)) b.AddAttribute(2, "step", "any");
        }
        b.AddMultipleAttributes(3, attributes);
        b.AddAttribute(4, "disabled", !enabled);
        if (inputType == "checkbox") b.AddAttribute(5, "checked", value is true);
        else b.AddAttribute(6, "value", Format(value));
        b.AddAttribute(7, evt, EventCallback.Factory.Create<ChangeEventArgs>(receiver, e =>
        {
            // Text that does not convert (12.5 for an int) keeps the current value and raises no change.
            object? parsed;
            try { parsed = Parse(e.Value, type); }
            catch (Exception ex) when (ex is ArgumentException or FormatException or NotSupportedException) { return Task.CompletedTask; }
            return changed(parsed);
        }));
        if (capture != null) b.AddElementReferenceCapture(8, capture);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// A select over items (option values are the item indexes); changed gets the chosen indexes,
    /// none when the empty option is chosen.
    /// </summary>
    public static void Select(RenderTreeBuilder b, int seq, object receiver, IList<object?> items, string? textField,
        Func<object?, bool> selected, Func<int[], Task> changed, bool enabled = true,
        IEnumerable<KeyValuePair<string, object?>>? attributes = null, string? nullText = null, bool multiple = false,
        Func<object?, RenderFragment?>? template = null, Action<ElementReference>? capture = null)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "select");
        b.AddMultipleAttributes(1, attributes);
        b.AddAttribute(2, "multiple", multiple);
        b.AddAttribute(3, "disabled", !enabled);
        if (!multiple) b.AddAttribute(4, "value", Enumerable.Range(0, items.Count).FirstOrDefault(i => selected(items[i]), -1));
        b.AddAttribute(5, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(receiver, e =>
            changed((e.Value as string[] ?? [e.Value?.ToString() ?? "-1"]).Select(int.Parse).Where(i => i >= 0).ToArray())));
        if (capture != null) b.AddElementReferenceCapture(6, capture);
        if (!multiple)
        {
            b.OpenElement(7, "option");
            b.AddAttribute(8, "value", -1);
            b.AddContent(9, nullText);
            b.CloseElement();
        }
        for (var i = 0; i < items.Count; i++)
        {
            b.OpenElement(10, "option");
            b.AddAttribute(11, "value", i);
            b.AddAttribute(12, "selected", multiple && selected(items[i]));
            // An option holds text only, so item templates are not rendered inside it.
            b.AddContent(14, GetValue(items[i], textField)?.ToString());
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>Renders content with value cascaded to it (a fixed value when it never changes).</summary>
    public static void Cascade<T>(RenderTreeBuilder b, int seq, T value, RenderFragment? content, bool isFixed = false)
    {
        b.OpenRegion(seq);
        b.OpenComponent<CascadingValue<T>>(0);
        b.AddComponentParameter(1, "Value", value);
        if (isFixed) b.AddComponentParameter(2, "IsFixed", true);
        b.AddComponentParameter(3, "ChildContent", content);
        b.CloseComponent();
        b.CloseRegion();
    }

    public static void Button(RenderTreeBuilder b, int seq, string? text, object click, bool enabled = true,
        string? cssClass = null, string? id = null, string? iconCssClass = null, string? title = null)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "button");
        b.AddAttribute(1, "type", "button");
        b.AddAttribute(2, "id", id);
        b.AddAttribute(3, "class", cssClass);
        b.AddAttribute(4, "title", title);
        b.AddAttribute(5, "disabled", !enabled);
        b.AddAttribute(6, "onclick", click);
        if (iconCssClass != null)
        {
            b.OpenElement(7, "span");
            b.AddAttribute(8, "class", iconCssClass);
            b.CloseElement();
        }
        b.AddContent(9, text);
        b.CloseElement();
        b.CloseRegion();
    }
}

/// <summary>Parameters every editor takes; unknown attributes (such as @onkeydown) go to the input.</summary>
public abstract class DxEditorBase : DxComponentBase
{
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? InputId { get; set; }
    [Parameter] public string? NullText { get; set; }
    [Parameter] public string? PlaceholderText { get => NullText; set => NullText = value; }
    [Parameter] public string? Placeholder { get => NullText; set => NullText = value; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public Dictionary<string, object>? Attributes { get; set; }

    protected ElementReference Element;

    public ValueTask FocusAsync() => Element.FocusAsync();

    protected virtual Dictionary<string, object?> InputAttributes() => new(Attributes ?? new())
    {
        ["class"] = CssClass, ["id"] = InputId ?? Id, ["placeholder"] = NullText, ["readonly"] = ReadOnly
    };
}

/// <summary>An editor that is one input bound to one value of type T.</summary>
public abstract class DxInputBase<T> : DxEditorBase
{
    protected abstract T Bound { get; set; }
    protected abstract EventCallback<T> BoundChanged { get; }
    protected virtual string Tag => "input";
    protected virtual string? InputType => null;
    protected virtual string Event => "onchange";

    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        DxInput.Input(builder, 0, this, typeof(T), Bound, v => SetAsync((T)v!), Enabled, InputAttributes(), Tag, InputType, Event, e => Element = e);

    protected virtual Task SetAsync(T value)
    {
        Bound = value;
        return BoundChanged.InvokeAsync(value);
    }
}
