// Stand-in for the UI component vendor's Blazor library: form layout, tabs, splitter, accordion,
// loading panel, pager and toolbar as plain divs and buttons.
using System.Collections;
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

/// <summary>A row of items. An item with Field edits that property of Data through ItemUpdating.</summary>
public class DxFormLayout : DxComponentBase
{
    [Parameter] public object? Data { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public string? Context { get; set; }
    /// <summary>
    /// CaptionPosition is ignored in this stub: every caption is a label placed above its editor,
    /// whatever position is given.
    /// </summary>
    [Parameter] public CaptionPosition CaptionPosition { get; set; }
    [Parameter] public EventCallback<KeyValuePair<string, object>> ItemUpdating { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row " + CssClass);
        DxInput.Cascade(builder, 2, this, ChildContent);
        builder.CloseElement();
    }

    /// <summary>A handled ItemUpdating decides what happens to the value; without a handler it is stored.</summary>
    internal Task UpdateAsync(string field, object? value)
    {
        if (ItemUpdating.HasDelegate) return ItemUpdating.InvokeAsync(new(field, value!));
        Data!.GetType().GetProperty(field)!.SetValue(Data, value);
        return Task.CompletedTask;
    }
}

public class DxFormLayoutItem : DxComponentBase
{
    [CascadingParameter] public DxFormLayout? Layout { get; set; }
    [Parameter] public string? Caption { get; set; }
    [Parameter] public string? CaptionCssClass { get; set; }
    [Parameter] public string? Field { get; set; }
    [Parameter] public int ColSpanXs { get; set; }
    [Parameter] public int ColSpanSm { get; set; }
    [Parameter] public int ColSpanMd { get; set; }
    [Parameter] public bool BeginRow { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public RenderFragment<object>? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible) return;
        if (BeginRow) builder.AddMarkupContent(0, "<div class=\"w-100\"></div>");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", string.Join(" ", new[] { (ColSpanXs, "col-"), (ColSpanSm, "col-sm-"), (ColSpanMd, "col-md-") }
            .Where(span => span.Item1 > 0).Select(span => span.Item2 + span.Item1).DefaultIfEmpty("col")));
        if (Caption != null)
        {
            builder.OpenElement(3, "label");
            builder.AddAttribute(4, "class", CaptionCssClass);
            builder.AddContent(5, Caption);
            builder.CloseElement();
        }
        var data = Layout?.Data;
        if (ChildContent != null) builder.AddContent(6, ChildContent(data!));
        else if (Field != null && data?.GetType().GetProperty(Field) is { } property)
            DxInput.Input(builder, 7, this, property.PropertyType, property.GetValue(data), value => Layout!.UpdateAsync(Field, value),
                Enabled && Layout!.Enabled);
        builder.CloseElement();
    }
}

/// <summary>Tab headers are buttons; only the active page's content is rendered.</summary>
public class DxTabs : DxComponentBase
{
    [Parameter] public int ActiveTabIndex { get; set; }
    [Parameter] public EventCallback<int> ActiveTabIndexChanged { get; set; }
    [Parameter] public TabsRenderMode RenderMode { get; set; }
    /// <summary>
    /// AllowTabReorder is ignored in this stub: tab headers keep their declared order, whereas the
    /// DevExpress tabs let the user drag headers into a new order when it is true.
    /// </summary>
    [Parameter] public bool AllowTabReorder { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    internal readonly List<DxTabPage> Pages = [];

    internal void Add(DxTabPage page)
    {
        Pages.Add(page);
        StateHasChanged();
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "role", "tablist");
        foreach (var page in Pages.Where(p => p.Visible))
        {
            var index = Pages.IndexOf(page);
            DxInput.Button(builder, 4, page.Text, EventCallback.Factory.Create(this, () =>
            {
                ActiveTabIndex = index;
                return ActiveTabIndexChanged.InvokeAsync(index);
            }), index != ActiveTabIndex);
        }
        builder.CloseElement();
        DxInput.Cascade(builder, 5, this, ChildContent);
        builder.CloseElement();
    }
}

public class DxTabPage : DxComponentBase, IDisposable
{
    [CascadingParameter] public DxTabs? Tabs { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void OnInitialized() => Tabs?.Add(this);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Visible && (Tabs == null || Tabs.Pages.IndexOf(this) == Tabs.ActiveTabIndex)) builder.AddContent(0, ChildContent);
    }

    public void Dispose() => Tabs?.Pages.Remove(this);
}

/// <summary>Panes side by side; a pane with a Size keeps it, the others share the rest.</summary>
public class DxSplitter : DxComponentBase
{
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Height { get; set; }
    [Parameter] public string? CssClass { get; set; }
    /// <summary>
    /// Orientation is ignored in this stub, so panes always sit side by side in a row, while the
    /// DevExpress splitter stacks them one above another when Orientation is Vertical.
    /// </summary>
    [Parameter] public Orientation Orientation { get; set; }
    [Parameter] public RenderFragment? Panes { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", $"display:flex;width:{Width};" + (Height == null ? "" : $"height:{Height};"));
        builder.AddContent(3, Panes);
        builder.CloseElement();
    }
}

public class DxSplitterPane : DxComponentBase
{
    [Parameter] public string? Size { get; set; }
    /// <summary>
    /// MinSize, MaxSize and AllowCollapse are ignored in this stub, and there is no drag handle, so
    /// SizeChanged is never raised, unlike the DevExpress pane, which the user can resize by
    /// dragging.
    /// </summary>
    [Parameter] public string? MinSize { get; set; }
    [Parameter] public string? MaxSize { get; set; }
    [Parameter] public bool AllowCollapse { get; set; }
    [Parameter] public string? CssClass { get; set; }
    [Parameter] public EventCallback<string> SizeChanged { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        builder.AddAttribute(2, "style", Size == null ? "flex:1 1 0;min-width:0;overflow:auto" : $"flex:0 0 {Size};overflow:auto");
        builder.AddContent(3, ChildContent);
        builder.CloseElement();
    }
}

public record AccordionItemContext(object DataItem, int Level);

/// <summary>A header button per Data item that opens or closes the item's content.</summary>
public class DxAccordion : DxComponentBase
{
    [Parameter] public IEnumerable? Data { get; set; }
    [Parameter] public bool Enabled { get; set; } = true;
    /// <summary>
    /// ExpandMode is ignored in this stub: each click toggles only its own item, so any number of
    /// items can be open together, unlike DevExpress, where a single-item mode closes the open item
    /// when another one opens.
    /// </summary>
    [Parameter] public AccordionExpandMode ExpandMode { get; set; }
    [Parameter] public AccordionExpandCollapseAction ExpandCollapseAction { get; set; }
    /// <summary>
    /// AnimationType is ignored in this stub: content appears and disappears at once, with no
    /// expand or collapse animation.
    /// </summary>
    [Parameter] public LayoutAnimationType AnimationType { get; set; }
    [Parameter] public RenderFragment? DataMappings { get; set; }
    [Parameter] public RenderFragment<AccordionItemContext>? ItemHeaderTextTemplate { get; set; }
    [Parameter] public RenderFragment<AccordionItemContext>? ItemContentTemplate { get; set; }

    internal string? TextFieldName;
    readonly HashSet<object> _open = new(ReferenceEqualityComparer.Instance);

    internal void Refresh() => StateHasChanged();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        DxInput.Cascade(builder, 0, this, DataMappings, true);
        foreach (var item in Data?.Cast<object>() ?? [])
        {
            var context = new AccordionItemContext(item, 0);
            builder.OpenElement(4, "div");
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "type", "button");
            builder.AddAttribute(7, "disabled", !Enabled);
            builder.AddAttribute(8, "onclick", EventCallback.Factory.Create(this, () => { if (!_open.Remove(item)) _open.Add(item); }));
            if (ItemHeaderTextTemplate != null) builder.AddContent(9, ItemHeaderTextTemplate(context));
            else builder.AddContent(10, DxInput.GetValue(item, TextFieldName)?.ToString());
            builder.CloseElement();
            if (_open.Contains(item)) builder.AddContent(11, ItemContentTemplate?.Invoke(context));
            builder.CloseElement();
        }
    }
}

/// <summary>Names the Data field that is an item's header text.</summary>
public class DxAccordionDataMapping : DxComponentBase
{
    [CascadingParameter] public DxAccordion? Accordion { get; set; }
    [Parameter] public string? Text { get; set; }

    protected override void OnParametersSet()
    {
        if (Accordion == null || Accordion.TextFieldName == Text) return;
        Accordion.TextFieldName = Text;
        Accordion.Refresh();
    }
}

/// <summary>Its content with, while Visible, the Text above it; a blocked content takes no input meanwhile.</summary>
public class DxLoadingPanel : DxComponentBase
{
    [Parameter] public bool Visible { get; set; }
    [Parameter] public EventCallback<bool> VisibleChanged { get; set; }
    [Parameter] public string? Text { get; set; }
    [Parameter] public bool IsContentBlocked { get; set; }
    [Parameter] public bool IsContentVisible { get; set; } = true;
    [Parameter] public bool ApplyBackgroundShading { get; set; }
    /// <summary>
    /// IndicatorAreaVisible, ApplyBackgroundShading and IndicatorAnimationType are ignored in this
    /// stub: it shows only the Text, with no animated indicator and no shading over the content.
    /// </summary>
    [Parameter] public bool IndicatorAreaVisible { get; set; }
    [Parameter] public WaitIndicatorAnimationType IndicatorAnimationType { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        if (Visible)
        {
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "role", "status");
            builder.AddContent(3, Text);
            builder.CloseElement();
        }
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "inert", Visible && IsContentBlocked);
        if (IsContentVisible || !Visible) builder.AddContent(6, ChildContent);
        builder.CloseElement();
        builder.CloseElement();
    }
}

public class DxPager : DxComponentBase
{
    [Parameter] public int PageCount { get; set; }
    [Parameter] public int ActivePageIndex { get; set; }
    [Parameter] public EventCallback<int> ActivePageIndexChanged { get; set; }
    [Parameter] public string? CssClass { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", CssClass);
        for (var i = 0; i < PageCount; i++)
        {
            var page = i;
            DxInput.Button(builder, 2, (i + 1).ToString(), EventCallback.Factory.Create(this, () =>
            {
                ActivePageIndex = page;
                return ActivePageIndexChanged.InvokeAsync(page);
            }), i != ActivePageIndex);
        }
        builder.CloseElement();
    }
}

public class DxToolbar : DxComponentBase
{
    [Parameter] public ToolbarRenderStyleMode ItemRenderStyleMode { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "toolbar");
        builder.AddContent(2, ChildContent);
        builder.CloseElement();
    }
}

public class ToolbarItemClickEventArgs { }

/// <summary>A button raising Click; one with Items opens or closes them as well.</summary>
public class DxToolbarItem : DxComponentBase
{
    [Parameter] public string? Text { get; set; }
    [Parameter] public string? IconCssClass { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public bool Enabled { get; set; } = true;
    [Parameter] public bool BeginGroup { get; set; }
    [Parameter] public ButtonRenderStyle RenderStyle { get; set; }
    [Parameter] public EventCallback<ToolbarItemClickEventArgs> Click { get; set; }
    [Parameter] public RenderFragment? Items { get; set; }

    bool _open;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (!Visible) return;
        if (BeginGroup) builder.AddMarkupContent(0, "<span> | </span>");
        DxInput.Button(builder, 1, Text, EventCallback.Factory.Create(this, () =>
        {
            _open = !_open;
            return Click.InvokeAsync(new());
        }), Enabled, iconCssClass: IconCssClass, title: Text);
        if (_open && Items != null)
        {
            builder.OpenElement(2, "div");
            builder.AddContent(3, Items);
            builder.CloseElement();
        }
    }
}
