// Stand-in for the UI component vendor's Blazor library: the grid, a plain table of Data with its
// columns, a focused row, detail rows, an edit form built from the columns, paging and layouts.
using System.Collections;
using System.Reflection;
using DevExpress.Blazor.Base;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace DevExpress.Blazor;

/// <summary>A visible index is a row's position among all rows as last rendered, over all pages.</summary>
public interface IGrid
{
    void BeginUpdate();
    void EndUpdate();
    void Reload();
    int GetFocusedRowIndex();
    void SetFocusedRowIndex(int visibleIndex);
    int GetVisibleRowCount();
    bool IsRowFocused(int visibleIndex);
    bool IsRowSelected(int visibleIndex);
    object? GetRowValue(int visibleIndex, string fieldName);
    object? GetDataItemValue(object dataItem, string fieldName);
    IReadOnlyList<IGridColumn> GetColumns();
    IReadOnlyList<IGridColumn> GetDataColumns();
    T? GetColumnEditSettings<T>(string fieldName) where T : class, IEditSettings;
    Task StartEditNewRowAsync();
    Task StartEditRowAsync(int visibleIndex);
    Task SaveChangesAsync();
    Task CancelEditAsync();
    bool IsEditing();
    bool IsEditingNewRow();
    void ShowRowDeleteConfirmation(int visibleIndex);
    void ShowColumnChooser();
    Task ExportToCsvAsync(string fileName);
    Task ExportToXlsxAsync(string fileName);
    Task ExportToXlsAsync(string fileName);
    Task ExportToPdfAsync(string fileName);
    GridPersistentLayout SaveLayout();
    void LoadLayout(GridPersistentLayout layout);
}

/// <summary>
/// Rows follow the columns' SortIndex/SortOrder. A row click focuses the row and raises
/// FocusedRowChanged. Editing shows a form row built from the editable columns on a copy of the
/// row (a new item for a new row); saving raises EditModelSaving and the handlers store the model.
/// Filtering, grouping and searching are not part of the stand-in; exports are CSV links.
/// </summary>
public class DxGrid : DxComponentBase, IGrid
{
    [Parameter] public object? Data { get; set; }
    [Parameter] public RenderFragment? Columns { get; set; }
    [Parameter] public RenderFragment<GridDetailRowTemplateContext>? DetailRowTemplate { get; set; }
    [Parameter] public RenderFragment<GridToolbarTemplateContext>? ToolbarTemplate { get; set; }
    [Parameter] public RenderFragment? GroupSummary { get; set; }
    [Parameter] public RenderFragment? TotalSummary { get; set; }
    [Parameter] public string? CssClass { get; set; }
    /// <summary>
    /// KeyFieldName is never read: rows are told apart by reference (the expanded set and the
    /// edited row), whereas the library identifies rows by this key field.
    /// </summary>
    [Parameter] public string? KeyFieldName { get; set; }
    [Parameter] public int PageSize { get; set; } = 10;
    [Parameter] public bool PagerVisible { get; set; } = true;
    [Parameter] public bool PageSizeSelectorVisible { get; set; }
    /// <summary>
    /// ValidationEnabled is never read: SaveChangesAsync raises EditModelSaving without checking
    /// the edit model, whereas the library validates it first and keeps the form open while it is
    /// invalid.
    /// </summary>
    [Parameter] public bool ValidationEnabled { get; set; } = true;
    /// <summary>
    /// EditMode is never read: every edit, PopupEditForm included, shows one form row under the
    /// edited row, or at the top for a new row, whereas the library edits in a popup, a form or the
    /// row's own cells.
    /// </summary>
    [Parameter] public GridEditMode EditMode { get; set; }
    [Parameter] public GridEditNewRowPosition EditNewRowPosition { get; set; }
    [Parameter] public bool ShowFilterRow { get; set; }
    [Parameter] public bool ShowGroupPanel { get; set; }
    [Parameter] public bool ShowSearchBox { get; set; }
    [Parameter] public bool AllowGroup { get; set; }
    [Parameter] public bool AllowSort { get; set; }
    [Parameter] public bool AllowColumnReorder { get; set; }
    [Parameter] public bool AllowSelectRowByClick { get; set; }
    [Parameter] public bool AutoExpandAllGroupRows { get; set; }
    [Parameter] public bool AutoCollapseDetailRow { get; set; }
    /// <summary>
    /// FocusedRowEnabled is never read: a row click focuses and highlights the row and raises
    /// FocusedRowChanged even when it is false, while the library focuses rows only when it is
    /// true.
    /// </summary>
    [Parameter] public bool FocusedRowEnabled { get; set; }
    /// <summary>
    /// HighlightRowOnHover, TextWrapEnabled, SizeMode, ColumnResizeMode and
    /// FilterMenuButtonDisplayMode are accepted but never read, so they change nothing here, unlike
    /// in the library.
    /// </summary>
    [Parameter] public bool HighlightRowOnHover { get; set; }
    [Parameter] public bool TextWrapEnabled { get; set; } = true;
    [Parameter] public SizeMode SizeMode { get; set; }
    [Parameter] public GridColumnResizeMode ColumnResizeMode { get; set; }
    [Parameter] public GridFilterMenuButtonDisplayMode FilterMenuButtonDisplayMode { get; set; }
    [Parameter] public GridDetailRowDisplayMode DetailRowDisplayMode { get; set; }
    [Parameter] public GridDetailExpandButtonDisplayMode DetailExpandButtonDisplayMode { get; set; }
    [Parameter] public Action<GridCustomizeElementEventArgs>? CustomizeElement { get; set; }
    [Parameter] public Func<GridPersistentLayoutEventArgs, Task>? LayoutAutoLoading { get; set; }
    [Parameter] public Func<GridPersistentLayoutEventArgs, Task>? LayoutAutoSaving { get; set; }
    [Parameter] public EventCallback<GridFocusedRowChangedEventArgs> FocusedRowChanged { get; set; }
    [Parameter] public EventCallback<GridEditStartEventArgs> EditStart { get; set; }
    [Parameter] public EventCallback<GridCustomizeEditModelEventArgs> CustomizeEditModel { get; set; }
    [Parameter] public EventCallback<GridEditModelSavingEventArgs> EditModelSaving { get; set; }
    [Parameter] public EventCallback<GridEditCancelingEventArgs> EditCanceling { get; set; }
    [Parameter] public EventCallback<GridDataItemDeletingEventArgs> DataItemDeleting { get; set; }

    readonly List<DxGridColumn> _columns = [];
    readonly HashSet<object> _expanded = new(ReferenceEqualityComparer.Instance);
    List<object> _rows = [];
    int _focused = -1, _page, _updates, _deleting = -1;
    object? _editItem, _editModel;
    bool _editing, _chooser;
    (string Name, string Href)? _export;

    internal IReadOnlyList<object> VisibleRows => _rows;
    internal void AddColumn(DxGridColumn column) { _columns.Add(column); Refresh(); }
    internal void RemoveColumn(DxGridColumn column) => _columns.Remove(column);
    internal void Refresh() => InvokeAsync(StateHasChanged);
    EventCallback On(Func<Task> callback) => EventCallback.Factory.Create(this, callback);
    EventCallback On(Action callback) => EventCallback.Factory.Create(this, callback);
    IEnumerable<DxGridDataColumn> DataColumns => _columns.OfType<DxGridDataColumn>();

    public void BeginUpdate() => _updates++;
    public void EndUpdate()
    {
        if (_updates > 0 && --_updates == 0) Refresh();
    }
    protected override bool ShouldRender() => _updates == 0;
    public void Reload() => Refresh();

    public int GetFocusedRowIndex() => _focused;
    public void SetFocusedRowIndex(int visibleIndex) => InvokeAsync(async () =>
    {
        if (PageSize > 0 && visibleIndex >= 0) _page = visibleIndex / PageSize;
        await FocusAsync(visibleIndex);
        StateHasChanged();
    });
    public int GetVisibleRowCount() => _rows.Count;
    public bool IsRowFocused(int visibleIndex) => visibleIndex == _focused;
    /// <summary>
    /// Selection here is the focused row when AllowSelectRowByClick is set; the library keeps
    /// selection apart from focus.
    /// </summary>
    public bool IsRowSelected(int visibleIndex) => AllowSelectRowByClick && visibleIndex == _focused;
    public object? GetRowValue(int visibleIndex, string fieldName) => Row(visibleIndex) is { } row ? DxInput.GetValue(row, fieldName) : null;
    public object? GetDataItemValue(object dataItem, string fieldName) => DxInput.GetValue(dataItem, fieldName);
    public IReadOnlyList<IGridColumn> GetColumns() => _columns;
    public IReadOnlyList<IGridColumn> GetDataColumns() => DataColumns.ToList();
    public T? GetColumnEditSettings<T>(string fieldName) where T : class, IEditSettings =>
        DataColumns.FirstOrDefault(c => c.FieldName == fieldName)?.Settings as T;
    object? Row(int visibleIndex) => visibleIndex >= 0 && visibleIndex < _rows.Count ? _rows[visibleIndex] : null;

    async Task FocusAsync(int visibleIndex)
    {
        if (visibleIndex == _focused) return;
        _focused = visibleIndex;
        await FocusedRowChanged.InvokeAsync(new(this, visibleIndex, Row(visibleIndex)));
    }

    public bool IsEditing() => _editing;
    public bool IsEditingNewRow() => _editing && _editItem == null;
    public Task StartEditNewRowAsync() => StartEditAsync(null);
    public Task StartEditRowAsync(int visibleIndex) => Row(visibleIndex) is { } row ? StartEditAsync(row) : Task.CompletedTask;

    async Task StartEditAsync(object? item)
    {
        // EditStart gets arguments holding no row, and nothing is read back from them; the library
        // passes the data item and whether it is new, and drops the edit when a handler cancels
        // it.
        await EditStart.InvokeAsync(new());
        var itemType = Data?.GetType().GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
        var model = item == null ? Activator.CreateInstance(itemType ?? typeof(object))!
            : typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(item, null)!;
        var args = new GridCustomizeEditModelEventArgs(model, item == null);
        await CustomizeEditModel.InvokeAsync(args);
        (_editing, _editItem, _editModel) = (true, item, args.EditModel);
        Refresh();
    }

    public async Task SaveChangesAsync()
    {
        if (!_editing) return;
        var args = new GridEditModelSavingEventArgs(_editModel!, _editItem == null);
        await EditModelSaving.InvokeAsync(args);
        if (!args.Cancel) EndEdit();
    }

    public async Task CancelEditAsync()
    {
        if (!_editing) return;
        // The library lets an EditCanceling handler cancel and keep the form open; here the form
        // always closes.
        await EditCanceling.InvokeAsync(new());
        EndEdit();
    }

    void EndEdit()
    {
        (_editing, _editItem, _editModel) = (false, null, null);
        Refresh();
    }

    public void ShowRowDeleteConfirmation(int visibleIndex)
    {
        _deleting = Row(visibleIndex) == null ? -1 : visibleIndex;
        Refresh();
    }

    async Task DeleteAsync()
    {
        var row = Row(_deleting);
        _deleting = -1;
        if (row != null) await DataItemDeleting.InvokeAsync(new(row));
    }

    public void ShowColumnChooser()
    {
        _chooser = !_chooser;
        Refresh();
    }

    /// <summary>Every format is offered as a CSV download link of the shown columns and rows.</summary>
    public Task ExportToCsvAsync(string fileName)
    {
        var columns = DataColumns.Where(c => c.Visible).ToList();
        var lines = _rows.Select(row => columns.Select(c => DisplayText(c, row)))
            .Prepend(columns.Select(c => c.Caption ?? c.FieldName))
            .Select(cells => string.Join(",", cells.Select(cell => "\"" + cell?.Replace("\"", "\"\"") + "\"")));
        _export = (fileName + ".csv", "data:text/csv;charset=utf-8," + Uri.EscapeDataString(string.Join("\r\n", lines)));
        Refresh();
        return Task.CompletedTask;
    }
    public Task ExportToXlsxAsync(string fileName) => ExportToCsvAsync(fileName);
    public Task ExportToXlsAsync(string fileName) => ExportToCsvAsync(fileName);
    public Task ExportToPdfAsync(string fileName) => ExportToCsvAsync(fileName);

    /// <summary>
    /// The layout keeps only the page, the page size and each data column's visibility; the
    /// library's layout also holds sorting, filtering, grouping, column order and widths.
    /// </summary>
    public GridPersistentLayout SaveLayout() => new()
    {
        PageIndex = _page, PageSize = PageSize,
        Columns = DataColumns.Select(c => new GridPersistentLayoutColumn { FieldName = c.FieldName, Visible = c.Visible }).ToList()
    };

    public void LoadLayout(GridPersistentLayout layout)
    {
        (_page, PageSize) = (layout.PageIndex, layout.PageSize > 0 ? layout.PageSize : PageSize);
        foreach (var saved in layout.Columns)
        foreach (var column in DataColumns.Where(c => c.FieldName == saved.FieldName))
            column.Visible = saved.Visible;
        Refresh();
    }

    async Task LayoutChangedAsync()
    {
        if (LayoutAutoSaving != null) await LayoutAutoSaving(new() { Layout = SaveLayout() });
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || LayoutAutoLoading == null) return;
        var args = new GridPersistentLayoutEventArgs();
        await LayoutAutoLoading(args);
        if (args.Layout != null) LoadLayout(args.Layout);
    }

    static string? DisplayText(DxGridDataColumn column, object row)
    {
        var value = DxInput.GetValue(row, column.FieldName);
        if (column.Settings is DxComboBoxSettings s && s.Data?.Cast<object>().FirstOrDefault(i => Equals(DxInput.GetValue(i, s.ValueFieldName), value)) is { } item)
            return DxInput.GetValue(item, s.TextFieldName)?.ToString();
        return column.DisplayFormat is not { } format ? value?.ToString()
            : format.Contains('{') ? string.Format(format, value)
            : value is IFormattable formattable ? formattable.ToString(format, null) : value?.ToString();
    }

    GridCustomizeElementEventArgs Customize(GridElementType type, int visibleIndex, IGridColumn? column = null)
    {
        var args = new GridCustomizeElementEventArgs(this, type, visibleIndex, column);
        CustomizeElement?.Invoke(args);
        return args;
    }

    /// <summary>
    /// Only the columns' preset SortIndex and SortOrder order the rows; clicking a header does not
    /// sort here, unlike the library when AllowSort is on.
    /// </summary>
    List<object> SortedRows()
    {
        var rows = (Data as IEnumerable)?.Cast<object>() ?? [];
        IOrderedEnumerable<object>? sorted = null;
        foreach (var c in DataColumns.Where(c => c.SortIndex >= 0).OrderBy(c => c.SortIndex))
        {
            Func<object, object?> key = row => DxInput.GetValue(row, c.FieldName);
            var descending = c.SortOrder == GridColumnSortOrder.Descending;
            sorted = sorted == null ? descending ? rows.OrderByDescending(key) : rows.OrderBy(key)
                : descending ? sorted.ThenByDescending(key) : sorted.ThenBy(key);
        }
        return (sorted ?? rows).ToList();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        _rows = SortedRows();
        var columns = _columns.Where(c => c.Visible).ToList();
        var size = PageSize > 0 ? PageSize : Math.Max(1, _rows.Count);
        var pages = Math.Max(1, (_rows.Count + size - 1) / size);
        _page = Math.Clamp(_page, 0, pages - 1);
        var detail = DetailRowTemplate != null && DetailRowDisplayMode != GridDetailRowDisplayMode.Never;
        var span = columns.Count + (detail ? 1 : 0);

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", CssClass);
        if (ToolbarTemplate != null)
        {
            b.OpenElement(2, "div");
            b.AddContent(3, ToolbarTemplate(new(this)));
            b.CloseElement();
        }
        if (_chooser)
        {
            b.OpenElement(4, "div");
            foreach (var c in DataColumns)
            {
                b.OpenElement(5, "label");
                DxInput.Input(b, 6, this, typeof(bool), c.Visible, _ => { c.Visible = !c.Visible; return LayoutChangedAsync(); });
                b.AddContent(7, c.Caption ?? c.FieldName);
                b.CloseElement();
            }
            b.CloseElement();
        }
        if (_deleting >= 0)
        {
            b.OpenElement(8, "div");
            b.AddContent(9, "Delete the row? ");
            DxInput.Button(b, 10, "Yes", On(DeleteAsync));
            DxInput.Button(b, 11, "No", On(() => _deleting = -1));
            b.CloseElement();
        }
        b.OpenElement(12, "table");
        b.OpenElement(13, "thead");
        b.OpenElement(14, "tr");
        if (detail) b.AddMarkupContent(15, "<th></th>");
        foreach (var c in columns)
        {
            b.OpenElement(16, "th");
            b.AddAttribute(17, "style", c.Width is { Length: > 0 } w ? "width:" + w + (char.IsDigit(w[^1]) ? "px" : "") : null);
            if (c is DxGridDataColumn d) b.AddContent(18, d.Caption ?? d.FieldName);
            else DxInput.Button(b, 19, "New", On(StartEditNewRowAsync));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.OpenElement(20, "tbody");
        if (IsEditingNewRow()) EditRow(b, 21, -1, span);
        for (var i = _page * size; i < Math.Min(_rows.Count, (_page + 1) * size); i++)
        {
            var (index, row) = (i, _rows[i]);
            var rowArgs = Customize(GridElementType.DataRow, i);
            b.OpenElement(22, "tr");
            b.AddAttribute(23, "class", rowArgs.CssClass);
            b.AddAttribute(24, "style", i == _focused ? "background-color:#cfe2ff;" + rowArgs.Style : rowArgs.Style);
            b.AddAttribute(25, "onclick", On(() => FocusAsync(index)));
            if (detail)
            {
                b.OpenElement(26, "td");
                if (DetailExpandButtonDisplayMode != GridDetailExpandButtonDisplayMode.Never)
                    DxInput.Button(b, 27, _expanded.Contains(row) ? "-" : "+", On(() =>
                    {
                        if (_expanded.Remove(row)) return;
                        if (AutoCollapseDetailRow) _expanded.Clear();
                        _expanded.Add(row);
                    }));
                b.CloseElement();
            }
            foreach (var c in columns)
            {
                var cellArgs = Customize(GridElementType.DataCell, i, c);
                b.OpenElement(28, "td");
                b.AddAttribute(29, "class", cellArgs.CssClass);
                b.AddAttribute(30, "style", cellArgs.Style);
                if (c is not DxGridDataColumn d)
                {
                    // The click focuses the row before its edit starts (the row's own click comes after it).
                    DxInput.Button(b, 31, "Edit", On(async () => { await FocusAsync(index); await StartEditRowAsync(index); }));
                    DxInput.Button(b, 32, "Delete", On(() => ShowRowDeleteConfirmation(index)));
                }
                else if (d.CellDisplayTemplate != null) b.AddContent(33, d.CellDisplayTemplate(new(row, DisplayText(d, row))));
                else b.AddContent(34, DisplayText(d, row));
                b.CloseElement();
            }
            b.CloseElement();
            if (_editing && ReferenceEquals(_editItem, row)) EditRow(b, 35, i, span);
            if (detail && _expanded.Contains(row))
            {
                b.OpenElement(36, "tr");
                b.AddAttribute(37, "style", Customize(GridElementType.DetailContent, i).Style);
                b.OpenElement(38, "td");
                b.AddAttribute(39, "colspan", span);
                b.AddContent(40, DetailRowTemplate!(new(row)));
                b.CloseElement();
                b.CloseElement();
            }
        }
        b.CloseElement();
        b.CloseElement();
        DxInput.Cascade(b, 41, this, content =>
        {
            content.AddContent(0, Columns);
            content.AddContent(1, TotalSummary);
        });
        if (PagerVisible && pages > 1)
        {
            b.OpenComponent<DxPager>(44);
            b.AddComponentParameter(45, "PageCount", pages);
            b.AddComponentParameter(46, "ActivePageIndex", _page);
            b.AddComponentParameter(47, "ActivePageIndexChanged", EventCallback.Factory.Create<int>(this, page =>
            {
                _page = page;
                return LayoutChangedAsync();
            }));
            b.CloseComponent();
        }
        if (_export is { } export)
        {
            b.OpenElement(48, "a");
            b.AddAttribute(49, "href", export.Href);
            b.AddAttribute(50, "download", export.Name);
            b.AddContent(51, export.Name);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>The edit form: an editor per visible, editable column that is a property of the edit model, then Save and Cancel.</summary>
    void EditRow(RenderTreeBuilder b, int seq, int visibleIndex, int span)
    {
        var model = _editModel!;
        var args = Customize(GridElementType.EditRow, visibleIndex);
        b.OpenRegion(seq);
        b.OpenElement(0, "tr");
        b.AddAttribute(1, "class", args.CssClass);
        b.AddAttribute(2, "style", args.Style);
        b.OpenElement(3, "td");
        b.AddAttribute(4, "colspan", span);
        foreach (var c in DataColumns.Where(c => c.Visible && !c.ReadOnly))
        {
            if (c.FieldName == null || model.GetType().GetProperty(c.FieldName) is not { CanWrite: true } property) continue;
            var value = property.GetValue(model);
            Task Set(object? v)
            {
                property.SetValue(model, DxInput.Parse(v, property.PropertyType));
                return Task.CompletedTask;
            }
            b.OpenElement(5, "label");
            b.AddContent(6, c.Caption ?? c.FieldName);
            if (c.Settings is DxComboBoxSettings s)
            {
                var items = s.Data?.Cast<object?>().ToList() ?? [];
                DxInput.Select(b, 7, this, items, s.TextFieldName, item => Equals(DxInput.GetValue(item, s.ValueFieldName), value),
                    chosen => Set(chosen.Length > 0 ? DxInput.GetValue(items[chosen[0]], s.ValueFieldName) : null));
            }
            else DxInput.Input(b, 8, this, property.PropertyType, value, Set, tag: c.Settings is DxMemoSettings ? "textarea" : "input",
                inputType: c.Settings is DxTimeEditSettings ? "time" : null);
            b.CloseElement();
        }
        DxInput.Button(b, 9, "Save", On(SaveChangesAsync));
        DxInput.Button(b, 10, "Cancel", On(CancelEditAsync));
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }
}
