// Stand-in for the UI component vendor's Blazor library: text, memo, spin, date, check and masked
// editors as plain inputs bound both ways, and buttons raising Click.
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace DevExpress.Blazor;

public class DxTextBox : DxInputBase<string>
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public bool Password { get; set; }
    [Parameter] public BindValueMode BindValueMode { get; set; }

    protected override string Bound { get => Text!; set => Text = value; }
    protected override EventCallback<string> BoundChanged => TextChanged;
    protected override string? InputType => Password ? "password" : "text";
    protected override string Event => BindValueMode == BindValueMode.OnInput ? "oninput" : "onchange";
}

public class DxMemo : DxInputBase<string>
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public EventCallback<string> TextChanged { get; set; }
    [Parameter] public int Rows { get; set; }

    protected override string Bound { get => Text!; set => Text = value; }
    protected override EventCallback<string> BoundChanged => TextChanged;
    protected override string Tag => "textarea";

    protected override Dictionary<string, object?> InputAttributes()
    {
        var attributes = base.InputAttributes();
        if (Rows > 0) attributes["rows"] = Rows;
        return attributes;
    }
}

public class DxSpinEdit<TValue> : DxInputBase<TValue>
{
    [Parameter] public TValue Value { get; set; } = default!;
    [Parameter] public EventCallback<TValue> ValueChanged { get; set; }
    [Parameter] public TValue Increment { get; set; } = default!;
    [Parameter] public TValue MinValue { get; set; } = default!;

    protected override TValue Bound { get => Value; set => Value = value; }
    protected override EventCallback<TValue> BoundChanged => ValueChanged;

    protected override Dictionary<string, object?> InputAttributes()
    {
        var attributes = base.InputAttributes();
        // An Increment or MinValue equal to default(TValue) writes no step or min attribute, so a
        // minimum of 0 cannot be set here, unlike the library's MinValue.
        if (!EqualityComparer<TValue>.Default.Equals(Increment, default)) attributes["step"] = DxInput.Format(Increment);
        if (!EqualityComparer<TValue>.Default.Equals(MinValue, default)) attributes["min"] = DxInput.Format(MinValue);
        return attributes;
    }
}

/// <summary>
/// A date input. A date that CustomDisabledDate (or OnCustomDisabledDate) marks disabled is not
/// taken. The day templates have no calendar to go into here.
/// </summary>
public class DxDateEdit<TValue> : DxInputBase<TValue>
{
    [Parameter] public TValue Date { get; set; } = default!;
    [Parameter] public EventCallback<TValue> DateChanged { get; set; }
    [Parameter] public DateTime MinDate { get; set; }
    [Parameter] public string? DisplayFormat { get; set; }
    [Parameter] public DatePickerDisplayMode DisplayMode { get; set; }
    [Parameter] public Action<CalendarCustomDisabledDateEventArgs>? CustomDisabledDate { get; set; }
    [Parameter] public Action<CalendarCustomDisabledDateEventArgs>? OnCustomDisabledDate { get; set; }
    [Parameter] public RenderFragment<DateTime>? SpinTemplate { get; set; }
    [Parameter] public RenderFragment<DateTime>? CaptionTemplate { get; set; }

    protected override TValue Bound { get => Date; set => Date = value; }
    protected override EventCallback<TValue> BoundChanged => DateChanged;

    protected override Dictionary<string, object?> InputAttributes()
    {
        var attributes = base.InputAttributes();
        if (MinDate != default) attributes["min"] = DxInput.Format(MinDate);
        return attributes;
    }

    /// <summary>
    /// The library greys such days out in its calendar; this plain input drops a disabled date
    /// without passing it to base.SetAsync.
    /// </summary>
    protected override Task SetAsync(TValue value)
    {
        var date = value switch { DateTime d => d, DateOnly d => d.ToDateTime(TimeOnly.MinValue), _ => (DateTime?)null };
        if (date is { } day)
        {
            var args = new CalendarCustomDisabledDateEventArgs { Date = day };
            CustomDisabledDate?.Invoke(args);
            OnCustomDisabledDate?.Invoke(args);
            if (args.IsDisabled) return Task.CompletedTask;
        }
        return base.SetAsync(value);
    }
}

public class CalendarCustomDisabledDateEventArgs
{
    public DateTime Date { get; init; }
    public bool IsDisabled { get; set; }
}

public class DxCheckBox<T> : DxInputBase<T>
{
    [Parameter] public T Checked { get; set; } = default!;
    [Parameter] public EventCallback<T> CheckedChanged { get; set; }

    protected override T Bound { get => Checked; set => Checked = value; }
    protected override EventCallback<T> BoundChanged => CheckedChanged;
}

/// <summary>An input holding its own value.</summary>
public class DxMaskedInput<T> : DxInputBase<T>
{
    /// <summary>
    /// The library's masked input takes Value and ValueChanged parameters and a Mask; this one
    /// takes none, so a bound value neither reaches it nor hears back from it.
    /// </summary>
    protected override T Bound { get; set; } = default!;
    protected override EventCallback<T> BoundChanged => default;
}

public class DxButton : DxComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public ButtonRenderStyle RenderStyle { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Visible) DxInput.Button(builder, 0, Text, Click, Enabled, CssClass, Id);
    }
}

/// <summary>A button beside an editor (given in the editor's Buttons).</summary>
public class DxEditorButton : DxComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? IconCssClass { get; set; }
    [Parameter] public string? Tooltip { get; set; }
    [Parameter] public EventCallback<MouseEventArgs> Click { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) =>
        DxInput.Button(builder, 0, Text, Click, iconCssClass: IconCssClass, title: Tooltip);
}
