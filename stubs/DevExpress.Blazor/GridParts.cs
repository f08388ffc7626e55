// Stand-in for the UI component vendor's Blazor library: the grid's columns, edit settings, summary
// items, event arguments, template contexts and persistent layout.
using System.Collections;
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

public interface IGridColumn
{
    string? Name { get; }
    bool Visible { get; set; }
}

/// <summary>A column registers with the grid it is declared in and renders nothing itself.</summary>
public abstract class DxGridColumn : DxComponentBase, IGridColumn, IDisposable
{
    [CascadingParameter] public DxGrid? Grid { get; set; }
    [Parameter] public string? Name { get; set; }
    [Parameter] public bool Visible { get; set; } = true;
    [Parameter] public string? Width { get; set; }

    bool? _declaredVisible;

    protected override void OnInitialized() => Grid?.AddColumn(this);

    /// <summary>
    /// Visible set in code (the column chooser, a layout, the page) stays when the grid renders
    /// again, until the declared value changes.
    /// </summary>
    public override Task SetParametersAsync(ParameterView parameters)
    {
        var visible = Visible;
        var hasDeclared = parameters.TryGetValue<bool>(nameof(Visible), out var declared);
        var task = base.SetParametersAsync(parameters);
        if (hasDeclared && declared == _declaredVisible) Visible = visible;
        if (hasDeclared) _declaredVisible = declared;
        return task;
    }

    public void Dispose() => Grid?.RemoveColumn(this);
}

public class DxGridDataColumn : DxGridColumn
{
    [Parameter] public string? FieldName { get; set; }
    [Parameter] public string? Caption { get; set; }
    [Parameter] public string? DisplayFormat { get; set; }
    [Parameter] public bool ReadOnly { get; set; }
    [Parameter] public int MinWidth { get; set; }
    [Parameter] public int SortIndex { get; set; } = -1;
    [Parameter] public GridColumnSortOrder SortOrder { get; set; }
    [Parameter] public GridTextAlignment TextAlignment { get; set; }
    [Parameter] public RenderFragment? EditSettings { get; set; }
    [Parameter] public RenderFragment<GridDataColumnCellDisplayTemplateContext>? CellDisplayTemplate { get; set; }

    /// <summary>The settings component declared in EditSettings.</summary>
    public IEditSettings? Settings { get; internal set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder) => DxInput.Cascade(builder, 0, this, EditSettings, true);
}

/// <summary>Shows New in its header and Edit and Delete in each row.</summary>
public class DxGridCommandColumn : DxGridColumn { }

public interface IEditSettings { }

/// <summary>Editor settings of the column it is declared in.</summary>
public abstract class DxEditSettings : DxComponentBase, IEditSettings
{
    [CascadingParameter] public DxGridDataColumn? Column { get; set; }

    protected override void OnInitialized()
    {
        if (Column == null) return;
        Column.Settings = this;
        Column.Grid?.Refresh();
    }
}

/// <summary>The column's cells show, and its editor chooses, the TextFieldName of the Data item whose ValueFieldName matches.</summary>
public class DxComboBoxSettings : DxEditSettings
{
    [Parameter] public IEnumerable? Data { get; set; }
    [Parameter] public string? ValueFieldName { get; set; }
    [Parameter] public string? TextFieldName { get; set; }
    [Parameter] public string? DropDownBodyCssClass { get; set; }
    [Parameter] public ListRenderMode ListRenderMode { get; set; }
    [Parameter] public ListSearchMode SearchMode { get; set; }
    [Parameter] public ListSearchFilterCondition SearchFilterCondition { get; set; }
    [Parameter] public DataEditorClearButtonDisplayMode ClearButtonDisplayMode { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }
}

public class DxDateEditSettings : DxEditSettings { }
public class DxTimeEditSettings : DxEditSettings { }
public class DxSpinEditSettings : DxEditSettings { }
public class DxCheckBoxSettings : DxEditSettings { }
public class DxMemoSettings : DxEditSettings { }
public class DxTextBoxSettings : DxEditSettings { }

/// <summary>Given in TotalSummary it shows the count or sum of FieldName over the grid's rows; there is no grouping to show a GroupSummary.</summary>
public class DxGridSummaryItem : DxComponentBase
{
    [CascadingParameter] public DxGrid? Grid { get; set; }
    [Parameter] public GridSummaryItemType SummaryType { get; set; }
    [Parameter] public string? FieldName { get; set; }
    [Parameter] public string? FooterColumnName { get; set; }
    [Parameter] public string? ValueDisplayFormat { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var values = Grid?.VisibleRows.Select(row => DxInput.GetValue(row, FieldName)).ToList() ?? [];
        object total = SummaryType == GridSummaryItemType.Count ? values.Count : values.Sum(value => Convert.ToDecimal(value));
        builder.OpenElement(0, "span");
        builder.AddContent(1, $"{SummaryType} {FieldName}: {string.Format(ValueDisplayFormat ?? "{0}", total)} ");
        builder.CloseElement();
    }
}

public record GridDataColumnCellDisplayTemplateContext(object DataItem, string? DisplayText);
public record GridDetailRowTemplateContext(object DataItem);
public record GridToolbarTemplateContext(IGrid Grid);

public class GridCustomizeElementEventArgs(IGrid grid, GridElementType elementType, int visibleIndex, IGridColumn? column)
{
    public IGrid Grid => grid;
    public GridElementType ElementType => elementType;
    public int VisibleIndex => visibleIndex;
    public IGridColumn? Column => column;
    public string? CssClass { get; set; }
    public string? Style { get; set; }
}

public class GridFocusedRowChangedEventArgs(IGrid grid, int visibleIndex, object? dataItem)
{
    public IGrid Grid => grid;
    public int VisibleIndex => visibleIndex;
    public object? DataItem => dataItem;
}

public class GridCustomizeEditModelEventArgs(object editModel, bool isNew)
{
    public object EditModel { get; set; } = editModel;
    public bool IsNew => isNew;
}

public class GridEditModelSavingEventArgs(object editModel, bool isNew)
{
    public object EditModel => editModel;
    public bool IsNew => isNew;
    public bool Cancel { get; set; }
}

public class GridDataItemDeletingEventArgs(object dataItem)
{
    public object DataItem => dataItem;
    public bool Cancel { get; set; }
}

public class GridEditStartEventArgs { }
public class GridEditCancelingEventArgs { }

public class GridPersistentLayoutEventArgs
{
    public GridPersistentLayout? Layout { get; set; }
}

/// <summary>What a saved layout keeps: the page, the page size and which columns are shown.</summary>
public class GridPersistentLayout
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
    public List<GridPersistentLayoutColumn> Columns { get; set; } = [];
}

public class GridPersistentLayoutColumn
{
    public string? FieldName { get; set; }
    public bool Visible { get; set; }
}
