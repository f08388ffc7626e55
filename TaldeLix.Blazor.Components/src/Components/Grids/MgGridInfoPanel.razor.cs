/*
 * Shows the focused row of a DevExpress grid as a side panel of caption and value pairs, and edits
 * those values in place while the grid is in edit mode. The owning wrapper drives it through
 * RefreshData, SetEditMode, ClearEditMode and Clear; each call updates the shared fields for grid,
 * item, edit model and columns, then asks for a render. Rendering reads those fields back through
 * GetActiveDataItem, so the edit model replaces the row item while editing. Column lists, editor
 * settings and combo texts are kept in per-instance dictionaries that live until disposal. A JS
 * helper makes the panel sticky after the first render and is released on dispose.
 */
using System.Collections.Immutable;
using System.Linq.Expressions;
using System.Reflection;
using TaldeLix.Core;
using DevExpress.Blazor;
using DevExpress.Blazor.Internal;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;

namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// Info panel component for MgGrid.
/// </summary>
public class MgGridInfoPanel : ComponentBase, IAsyncDisposable, IInfoPanelBase
{
    #region Inject

    /// <summary>
    /// Used only for the sticky-positioning JS calls in InitializeStickyAsync and DisposeAsync.
    /// </summary>
    [Inject]
    private IJSRuntime JSRuntime { get; set; } = null!;

    #endregion

    #region Element References

    /// <summary>
    /// Filled by the element reference capture in BuildRenderTree, so it only points at the DOM
    /// element after the first render; passing it to JS earlier would hand over an empty reference.
    /// </summary>
    private ElementReference _panelElement;
    /// <summary>
    /// Set only after initSticky completes without a JSException, so DisposeAsync only calls
    /// disposeSticky when there is something to release.
    /// </summary>
    private bool _isJsInitialized;

    #endregion

    #region Parameters

    /// <summary>
    /// Template for completely custom header content (replaces the Caption).
    /// </summary>
    [Parameter]
    public RenderFragment<InfoPanelContext>? HeaderTemplate { get; set; }

    /// <summary>
    /// Template for content before the columns (e.g., status badges, thumbnails).
    /// </summary>
    [Parameter]
    public RenderFragment<InfoPanelContext>? BeforeColumnsTemplate { get; set; }

    /// <summary>
    /// Template for the main columns section.
    /// If not set, renders automatically generated column list.
    /// </summary>
    [Parameter]
    public RenderFragment<InfoPanelContext>? ColumnsTemplate { get; set; }

    /// <summary>
    /// Template for content after the columns (e.g., action buttons, related entities).
    /// </summary>
    [Parameter]
    public RenderFragment<InfoPanelContext>? AfterColumnsTemplate { get; set; }

    /// <summary>
    /// Template for footer content (e.g., timestamps, audit info).
    /// </summary>
    [Parameter]
    public RenderFragment<InfoPanelContext>? FooterTemplate { get; set; }

    /// <summary>
    /// Event triggered when a data item is selected (manual mode).
    /// </summary>
    [Parameter]
    public EventCallback<object?> OnDataItemChanged { get; set; }

    /// <summary>
    /// Whether to show read-only fields in edit mode (true) or hide them (false, default).
    /// </summary>
    [Parameter]
    public bool ShowReadOnlyFieldsInEditMode { get; set; }

    /// <summary>
    /// Fixed column count. If not set, auto-detects based on container width.
    /// </summary>
    [Parameter]
    public int? FixedColumnCount { get; set; }

    /// <summary>
    /// Container width breakpoint for switching to 2 columns (pixels).
    /// </summary>
    [Parameter]
    public int TwoColumnBreakpoint { get; set; } = 400;

    /// <summary>
    /// Container width breakpoint for switching to 3 columns (pixels).
    /// </summary>
    [Parameter]
    public int ThreeColumnBreakpoint { get; set; } = 800;

    /// <summary>
    /// Container width breakpoint for switching to 4 columns (pixels).
    /// </summary>
    [Parameter]
    public int FourColumnBreakpoint { get; set; } = 1300;

    #endregion

    #region Fields

    /// <summary>
    /// Passed unchanged to the JS initSticky call as its offset argument.
    /// </summary>
    private const int DefaultTopOffset = 300;

    /// <summary>
    /// Current grid reference
    /// </summary>
    protected IMgGridBase? _currentGrid;

    /// <summary>
    /// Current selected data item
    /// </summary>
    protected object? _currentDataItem;

    /// <summary>
    /// Cascading wrapper reference (set by Blazor)
    /// </summary>
    [CascadingParameter]
    public MgGridWithInfoPanel? GridWrapper { get; set; }

    /// <summary>
    /// Focused row visible index for navigation display.
    /// </summary>
    protected int _focusedRowVisibleIndex = -1;

    /// <summary>
    /// Cached "all data columns" list. Only invalidated when the grid or its data item type changes.
    /// Avoids re-creating List&lt;DxGridDataColumn&gt; on every render pass.
    /// </summary>
    protected List<DxGridDataColumn> _allDataColumns = new();

    /// <summary>
    /// Prevents re-entrant renders during SetEditMode / ClearEditMode / RefreshData.
    /// </summary>
    private bool _pendingStateChange;

    /// <summary>
    /// Edit mode flag
    /// </summary>
    protected bool _isEditMode;

    /// <summary>
    /// Model being edited in edit mode
    /// </summary>
    protected object? _editModel;

    /// <summary>
    /// Returns the data item to display: edit model in edit mode, otherwise current data item.
    /// </summary>
    protected object? GetActiveDataItem()
    {
        // Both conditions are needed: edit mode with no model falls back to the row item instead
        // of showing nothing.
        if (_isEditMode && _editModel is not null)
            return _editModel;
        // Also reached after ClearEditMode; because SetEditMode stored the edit model here as
        // well, the panel keeps showing that same object until the next RefreshData.
        return _currentDataItem;
    }

    /// <summary>
    /// Cached GetEditSettings results keyed by (DataItemType, FieldName).
    /// EditSettings are static descriptor objects — they never change between renders.
    /// </summary>
    private readonly Dictionary<(Type DataItemType, string FieldName), IEditSettings?> _editSettingsCache = new();

    /// <summary>
    /// Cached ComboBox display text lookups keyed by (DataItemType, SettingsRef, Value).
    /// EditSettings is a static descriptor, so (Type, Settings, Value) uniquely identifies the lookup result.
    /// </summary>
    private readonly Dictionary<(Type DataItemType, object Settings, object? Value), string?> _comboBoxTextCache = new();

    /// <summary>
    /// Cached GetDataColumns results keyed by data item type.
    /// </summary>
    private readonly Dictionary<Type, List<DxGridDataColumn>> _columnsCache = new();

    /// <summary>
    /// Returns cached (or freshly resolved) IEditSettings for the given grid + field.
    /// Safe to call during render — GetColumnEditSettings is a pure in-memory lookup.
    /// </summary>
    private IEditSettings? GetEditSettingsCached(Type dataItemType, string fieldName)
    {
        // A null result here is not cached, so the lookup runs again once a grid is attached.
        if (_currentGrid is null || string.IsNullOrEmpty(fieldName))
            return null;

        // The key holds only the item type and field name, not the grid, so the first settings
        // found for a pair are reused for the rest of the component's lifetime.
        var key = (dataItemType, fieldName);
        // TryGetValue also finds stored nulls, so fields with no settings, or whose lookup threw,
        // are not queried again.
        if (_editSettingsCache.TryGetValue(key, out var cached))
            return cached;

        IEditSettings? result = null;
        try
        {
            // The first non-null match wins in this order, so a field with combo settings is
            // reported as a combo even if it also has other settings. Text box settings come last
            // and map to EditSettingsType.None in GetEditSettingsType.
            result = (IEditSettings?)_currentGrid.GetColumnEditSettings<DxComboBoxSettings>(fieldName)
                ?? _currentGrid.GetColumnEditSettings<DxDateEditSettings>(fieldName)
                ?? _currentGrid.GetColumnEditSettings<DxTimeEditSettings>(fieldName)
                ?? _currentGrid.GetColumnEditSettings<DxSpinEditSettings>(fieldName)
                ?? _currentGrid.GetColumnEditSettings<DxCheckBoxSettings>(fieldName)
                ?? _currentGrid.GetColumnEditSettings<DxMemoSettings>(fieldName)
                ?? (IEditSettings?)_currentGrid.GetColumnEditSettings<DxTextBoxSettings>(fieldName);
        }
        catch
        {
            // ignored
        }

        // Stores the null result too, including after an exception, so a failing lookup costs one
        // try per field.
        _editSettingsCache[key] = result;
        return result;
    }

    /// <summary>
    /// Returns cached ComboBox display text for the given (dataItemType, settings, value) triple.
    /// </summary>
    private string? ResolveComboBoxDisplayTextCached(Type dataItemType, DxComboBoxSettings settings, object value)
    {
        // Tuple equality compares the boxed value with Equals, so a boxed 5 finds the entry stored
        // under another boxed 5.
        var key = (dataItemType, settings, value);
        if (_comboBoxTextCache.TryGetValue(key, out var cached))
            return cached;

        // A miss (null text) is cached just like a hit.
        var result = ResolveComboBoxDisplayText(settings, value);
        _comboBoxTextCache[key] = result;
        return result;
    }

    /// <summary>
    /// Resolves the display text for a ComboBox value by looking up the matching item in DxComboBoxSettings.Data.
    /// DisplayFormat (e.g. "background-color: {0}") applies to plain cells, not to ComboBox editors.
    /// </summary>
    private string? ResolveComboBoxDisplayText(DxComboBoxSettings settings, object value)
    {
        // Without data or either field name there is nothing to match against, so the caller falls
        // back to DisplayFormat or FormatValue.
        if (settings.Data == null || string.IsNullOrEmpty(settings.ValueFieldName) || string.IsNullOrEmpty(settings.TextFieldName))
            return null;

        try
        {
            // Linear scan over the whole data source, which is why the result is cached per value.
            foreach (var item in (System.Collections.IEnumerable)settings.Data)
            {
                if (item == null) continue;
                var itemType = item.GetType();
                // Properties are resolved for each item, so a mixed-type source still works item
                // by item; items that lack either property are skipped instead of ending the
                // search.
                var valueProp = itemType.GetProperty(settings.ValueFieldName);
                var textProp = itemType.GetProperty(settings.TextFieldName);
                if (valueProp == null || textProp == null) continue;

                var itemValue = valueProp.GetValue(item);
                // Uses the item value's Equals, so the types must match: a long 5 in the source
                // does not match an int 5 in the row.
                if (itemValue != null && itemValue.Equals(value))
                    return textProp.GetValue(item)?.ToString();
            }
        }
        catch
        {
            // ignored
        }

        // Also the result when the source has no match or a property getter threw.
        return null;
    }

    /// <summary>
    /// Formats a cell value for plain display when no ComboBox text or DisplayFormat applies.
    /// </summary>
    private static string FormatValue(object? value)
    {
        // Null shows as an empty string, never as a placeholder.
        if (value is null) return string.Empty;
        // The number formats follow the current culture; under en-US, 1234.5m gives "1,234.50" and
        // 1234567 gives "1,234,567". TimeSpan shows only the hours component, so 26 hours gives
        // "02:00:00". A bool shows one of two fixed words.
        return value switch
        {
            DateTime dt      => dt.ToString("yyyy-MM-dd HH:mm:ss"),
            DateOnly d       => d.ToString("yyyy-MM-dd"),
            TimeOnly t       => t.ToString("HH:mm:ss"),
            TimeSpan ts      => ts.ToString(@"hh\:mm\:ss"),
            bool b           => b ? "Igen" : "Nem",
            decimal dec      => dec.ToString("N2"),
            double dbl       => dbl.ToString("N2"),
            float f          => f.ToString("N2"),
            int or long or short or byte => $"{value:N0}",
            _                => value.ToString() ?? string.Empty
        };
    }

    /// <summary>
    /// Gets columns to display, considering edit mode and read-only settings.
    /// </summary>
    protected IEnumerable<DxGridDataColumn> GetVisibleColumns()
    {
        // Outside edit mode, or when read-only fields are wanted, the cached list itself is
        // returned.
        if (!_isEditMode || ShowReadOnlyFieldsInEditMode)
            return _allDataColumns;

        // The filter is lazy and runs again on each enumeration, so it reflects ReadOnly as it is
        // at render time.
        return _allDataColumns.Where(c => !c.ReadOnly);
    }

    /// <summary>
    /// Gets the value for a specific column.
    /// </summary>
    protected object? GetCellValue(DxGridDataColumn column)
    {
        // Reads from the edit model while editing, so typed values show up immediately after each
        // change.
        var dataItem = GetActiveDataItem();
        if (_currentGrid is null || dataItem is null || string.IsNullOrWhiteSpace(column.FieldName))
            return null;

        try
        {
            // The grid resolves the field path, so this may succeed where a plain reflection
            // lookup of FieldName would not.
            return _currentGrid.GetDataItemValue(dataItem, column.FieldName);
        }
        catch
        {
            // A failed read shows as an empty cell instead of breaking the panel render.
            return null;
        }
    }

    /// <summary>
    /// Cached version of GetAllDataColumns — keyed by data item type.
    /// </summary>
    private List<DxGridDataColumn> GetAllDataColumnsCached(Type dataItemType, IMgGridBase grid)
    {
        // Keyed by item type only, so two grids sharing an item type share the first column list
        // built.
        if (_columnsCache.TryGetValue(dataItemType, out var cached))
            return cached;
        var result = GetAllDataColumns(grid);
        // The same list instance is stored here and assigned to _allDataColumns, so modifying
        // _allDataColumns would change this cache entry too.
        _columnsCache[dataItemType] = result;
        return result;
    }

    /// <summary>
    /// Retrieves all DxGridDataColumn instances from the grid's DataColumns collection.
    /// </summary>
    protected static List<DxGridDataColumn> GetAllDataColumns(IMgGridBase grid)
    {
        // Always returns a list, empty when the grid has no columns or the lookup fails.
        var columns = new List<DxGridDataColumn>();

        try
        {
            var gridColumns = grid.GetDataColumns();

            if (gridColumns is not null)
            {
                // If enumeration throws partway, the columns collected so far are still returned.
                foreach (var col in gridColumns)
                {
                    // Non-data columns and columns without a field name are dropped, because
                    // nothing could be read for them.
                    if (col is DxGridDataColumn dataCol && !string.IsNullOrWhiteSpace(dataCol.FieldName))
                    {
                        columns.Add(dataCol);
                    }
                }
            }
        }
        catch
        {
            // ignored
        }

        return columns;
    }

    /// <summary>
    /// A coarse category of the editor settings found for a column; text box settings and no
    /// settings both map to None.
    /// </summary>
    private enum EditSettingsType
    {
        None,
        ComboBox,
        DateEdit,
        TimeEdit,
        SpinEdit,
        CheckBox,
        Memo
    }

    /// <summary>
    /// Returns None when there is no active item, because the settings lookup is keyed by the
    /// item's runtime type.
    /// </summary>
    private EditSettingsType GetEditSettingsType(DxGridDataColumn column)
    {
        var dataItem = GetActiveDataItem();
        if (dataItem is null) return EditSettingsType.None;

        var dataItemType = dataItem.GetType();
        // Uses the runtime type, so a derived item type gets its own cache entries.
        var settings = GetEditSettingsCached(dataItemType, column.FieldName);

        return settings switch
        {
            DxComboBoxSettings => EditSettingsType.ComboBox,
            DxDateEditSettings => EditSettingsType.DateEdit,
            DxTimeEditSettings => EditSettingsType.TimeEdit,
            DxSpinEditSettings => EditSettingsType.SpinEdit,
            DxCheckBoxSettings => EditSettingsType.CheckBox,
            DxMemoSettings => EditSettingsType.Memo,
            _ => EditSettingsType.None
        };
    }

    #endregion

    #region Rendering

    /// <summary>
    /// Builds the outer panel div with header, toolbar, content and footer in that order. The
    /// content shows the column sections only when both a grid and an active item exist; otherwise
    /// it shows a fixed placeholder text.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        // For example, edit mode with FixedColumnCount 3 gives "mg-grid-info-panel edit-mode
        // mg-columns-3"; outside edit mode with no fixed count, both extra parts are empty
        // strings.
        __builder.AddAttribute(1, "class", "mg-grid-info-panel " + (_isEditMode ? "edit-mode" : "") + " " + GetColumnCountClass());
        // Captures the element for the JS sticky calls made after render.
        __builder.AddElementReferenceCapture(2, element => _panelElement = element);

        // Custom header template or default caption
        if (HeaderTemplate is not null)
        {
            // The header template replaces the caption; with neither a template nor a grid, no
            // header is rendered.
            __builder.AddContent(3, HeaderTemplate(CreateContext()));
        }
        else if (_currentGrid is not null)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "mg-info-panel-header");
            __builder.AddContent(6, _currentGrid.Caption);
            __builder.CloseElement();
        }

        // Toolbar
        if (_currentGrid is not null)
        {
            // The toolbar appears only with a grid, because the toolbar component takes the grid
            // as a parameter.
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "mg-info-panel-toolbar");
            __builder.OpenComponent<MgGridToolbarTemplate>(9);
            __builder.AddComponentParameter(10, "Grid", _currentGrid);
            // Restricts the toolbar to the grid's edit tools, shown as icons only.
            __builder.AddComponentParameter(11, "OnlyGridEditTools", true);
            __builder.AddComponentParameter(12, "ShowOnlyIcon", true);
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        // Main content area
        __builder.OpenElement(13, "div");
        __builder.AddAttribute(14, "class", "mg-info-panel-content");

        // Uses GetActiveDataItem, so an edit model counts as an item even when no row was passed.
        if (GetActiveDataItem() is not null && _currentGrid is not null)
        {
            // Before columns section
            if (BeforeColumnsTemplate is not null)
            {
                __builder.AddContent(15, BeforeColumnsTemplate(CreateContext()));
            }

            // Main columns section
            if (ColumnsTemplate is not null)
            {
                // A custom columns template fully replaces the generated caption/value list.
                __builder.AddContent(16, ColumnsTemplate(CreateContext()));
            }
            else
            {
                __builder.AddContent(17, RenderDefaultColumns());
            }

            // After columns section
            if (AfterColumnsTemplate is not null)
            {
                __builder.AddContent(18, AfterColumnsTemplate(CreateContext()));
            }
        }
        else
        {
            // Empty state, shown while no row is selected or after Clear.
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "mg-info-panel-empty");
            __builder.OpenElement(21, "p");
            __builder.AddContent(22, "Válasszon ki egy sort az adatok megtekintéséhez");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.CloseElement();

        // Footer template
        if (FooterTemplate is not null)
        {
            // The footer is rendered even without an item; its context then carries a null item.
            __builder.AddContent(23, FooterTemplate(CreateContext()));
        }

        __builder.CloseElement();
    }

    #region Context Helper

    /// <summary>
    /// Creates an InfoPanelContext with the current state.
    /// </summary>
    private InfoPanelContext CreateContext() => new(
        GetActiveDataItem(),
        _isEditMode);

    #region Column Count & Layout

    /// <summary>
    /// Only the values 1 through 4 map to a fixed class. Null, 0 or values above 4 give an empty
    /// class and leave the layout to responsive CSS.
    /// </summary>
    private string GetColumnCountClass()
    {
        return FixedColumnCount switch
        {
            1 => "mg-columns-1",
            2 => "mg-columns-2",
            3 => "mg-columns-3",
            4 => "mg-columns-4",
            _ => "" // Auto mode - responsive CSS
        };
    }

    #endregion

    #region Default Column Rendering

    /// <summary>
    /// Builds one label/value pair per visible column. In edit mode, editable columns get a typed
    /// editor; all others get a display span or a link.
    /// </summary>
    private RenderFragment RenderDefaultColumns()
    {
        return builder =>
        {
            var dataItem = GetActiveDataItem();
            // Guards against the item being cleared between building the fragment and running it.
            if (dataItem is null) return;

            var dataItemType = dataItem.GetType();
            var visibleColumns = GetVisibleColumns();

            // Sequence numbers keep increasing across the loop, so each column's elements get
            // different numbers on each pass.
            var i = 0;
            builder.OpenElement(i++, "div");
            builder.AddAttribute(i++, "class", "mg-info-panel-grid");

            foreach (var column in visibleColumns)
            {
                // Display text, raw value and settings type are each computed once per column and
                // passed down to the cell renderers.
                var displayText = GetDisplayTextFromGrid(column);
                var value = GetCellValue(column);
                var settingsType = GetEditSettingsType(column);
                // ReadOnly columns stay display-only even in edit mode; they only appear here when
                // ShowReadOnlyFieldsInEditMode is set.
                var isEditable = _isEditMode && !column.ReadOnly;

                builder.OpenElement(i++, "div");
                builder.AddAttribute(i++, "class", "mg-info-panel-item");

                builder.OpenElement(i++, "label");
                builder.AddAttribute(i++, "class", isEditable ? "mg-info-panel-label editable" : "mg-info-panel-label");
                // Falls back to the field name when the caption is blank.
                builder.AddContent(i++, GetColumnCaption(column));
                builder.CloseElement();

                builder.OpenElement(i++, "div");
                if (isEditable)
                {
                    // The render fragment is invoked directly, so the editor is written into this
                    // builder inside the wrapper div.
                    RenderEditableCell(column, dataItem, dataItemType, value, displayText, settingsType)(builder);
                }
                else
                {
                    // The column and item are passed so link columns can build their URL; the
                    // editable path's fallback leaves them out.
                    RenderCellContent(value, displayText, column, dataItem)(builder);
                }
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
        };
    }

    #endregion

    #region Caption & Display Text Helpers

    /// <summary>
    /// A blank or whitespace caption falls back to FieldName, so every label has text.
    /// </summary>
    private static string GetColumnCaption(DxGridDataColumn column)
    {
        return string.IsNullOrWhiteSpace(column.Caption) ? column.FieldName : column.Caption;
    }

    /// <summary>
    /// Gets the display text for a column: ComboBox item text, DisplayFormat result or formatted value.
    /// </summary>
    protected string GetDisplayTextFromGrid(DxGridDataColumn column)
    {
        // Yields the text used for display spans, link text and title tooltips, working on the
        // edit model while editing.
        var dataItem = GetActiveDataItem();
        if (_currentGrid is null || dataItem is null || string.IsNullOrWhiteSpace(column.FieldName))
            return string.Empty;

        try
        {
            var value = _currentGrid.GetDataItemValue(dataItem, column.FieldName);
            if (value is null)
                return string.Empty;

            var dataItemType = dataItem.GetType();
            // A combo column shows the matching item's text; if no item matches, the raw value
            // goes through DisplayFormat or FormatValue instead.
            if (GetEditSettingsCached(dataItemType, column.FieldName) is DxComboBoxSettings comboBoxSettings)
            {
                var comboText = ResolveComboBoxDisplayTextCached(dataItemType, comboBoxSettings, value);
                if (!string.IsNullOrEmpty(comboText))
                    return comboText;
            }

            // For example, "{0:N1}" formats 3.14159 through string.Format as "3.1", and "N1" gives
            // the same through IFormattable.
            if (!string.IsNullOrEmpty(column.DisplayFormat))
            {
                try
                {
                    // A format without "{" (such as "g") is the value's own format string, as in the
                    // grid's cells. A malformed format string throws FormatException, which drops
                    // through to FormatValue instead of blanking the cell.
                    if (column.DisplayFormat.Contains('{'))
                        return string.Format(column.DisplayFormat, value);
                    // A value that is not IFormattable, with a format lacking "{", ends up in
                    // FormatValue.
                    if (value is IFormattable formattable)
                        return formattable.ToString(column.DisplayFormat, null);
                }
                catch
                {
                    // ignored
                }
            }

            return FormatValue(value);
        }
        catch
        {
            // Any failure while reading the value gives an empty string.
            return string.Empty;
        }
    }

    #endregion

    #region Editable Cell Rendering

    /// <summary>
    /// Chooses the editor for one editable cell. Combo settings win first; after that the
    /// property's CLR type decides (bool, DateTime, DateOnly, int, decimal, double); then memo
    /// settings; and anything else gets a text box. Editors write through reflection into the
    /// active item.
    /// </summary>
    private RenderFragment RenderEditableCell(
        DxGridDataColumn column,
        object dataItem,
        Type dataItemType,
        object? value,
        string displayText,
        EditSettingsType settingsType)
    {
        return builder =>
        {
            var seq = 0;
            // Reflection on FieldName finds only a direct public property; a dotted path or a
            // missing property returns null.
            var propertyInfo = dataItemType.GetProperty(column.FieldName);

            if (propertyInfo is null)
            {
                // Without a property there is nothing to write to, so the cell is shown read-only.
                RenderCellContent(value, displayText)(builder);
                return;
            }

            // Nullable wrappers are removed for the type checks, so int? reaches the int editor,
            // which handles the nullable case itself.
            var propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

            // The settings are read again to get the typed object; the enum alone only says a
            // combo applies.
            if (settingsType == EditSettingsType.ComboBox
                && GetEditSettingsCached(dataItemType, column.FieldName) is DxComboBoxSettings comboBoxSettings)
            {
                RenderComboBoxEditor(builder, ref seq, dataItem, propertyInfo, comboBoxSettings);
                return;
            }

            // Type checks come before the memo check, so a DateTime field with memo settings still
            // gets a date editor.
            if (propertyType == typeof(bool))
            {
                RenderCheckBoxEditor(builder, ref seq, dataItem, propertyInfo);
            }
            else if (propertyType == typeof(DateTime))
            {
                RenderDateTimeEditor(builder, ref seq, dataItem, propertyInfo, column.DisplayFormat);
            }
            else if (propertyType == typeof(DateOnly))
            {
                RenderDateOnlyEditor(builder, ref seq, dataItem, propertyInfo, column.DisplayFormat);
            }
            else if (propertyType == typeof(int))
            {
                RenderSpinIntEditor(builder, ref seq, dataItem, propertyInfo);
            }
            else if (propertyType == typeof(decimal))
            {
                RenderSpinDecimalEditor(builder, ref seq, dataItem, propertyInfo);
            }
            else if (propertyType == typeof(double))
            {
                RenderSpinDoubleEditor(builder, ref seq, dataItem, propertyInfo);
            }
            else if (settingsType == EditSettingsType.Memo)
            {
                RenderMemoEditor(builder, ref seq, dataItem, propertyInfo);
            }
            else
            {
                // Catches every other type, such as string, long, Guid, TimeOnly or enums, and
                // edits it as text.
                RenderTextBoxEditor(builder, ref seq, dataItem, propertyInfo);
            }
        };
    }

    /// <summary>
    /// Uses a non-nullable checkbox, so a null bool? shows as unchecked and any click writes true
    /// or false.
    /// </summary>
    private void RenderCheckBoxEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        builder.OpenComponent<DxCheckBox<bool>>(seq++);
        builder.AddAttribute(seq++, "Checked", (bool)(propertyInfo.GetValue(dataItem) ?? false));
        builder.AddAttribute(seq++, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v =>
        {
            // Writes straight into the item being edited; InvokeAsync(StateHasChanged) then
            // re-renders so the display texts reflect the new value.
            propertyInfo.SetValue(dataItem, v);
            InvokeAsync(StateHasChanged);
        }));
        builder.CloseComponent();
    }

    private void RenderDateTimeEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, string? displayFormat = null)
    {
        // Nullable fields need a DxDateEdit over DateTime?, otherwise the editor could not show or
        // write back null.
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;
        var currentValue = propertyInfo.GetValue(dataItem);

        if (isNullable)
        {
            builder.OpenComponent<DxDateEdit<DateTime?>>(seq++);
            builder.AddAttribute(seq++, "Date", (DateTime?)currentValue);
            builder.AddAttribute(seq++, "DateChanged", EventCallback.Factory.Create<DateTime?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }
        else
        {
            builder.OpenComponent<DxDateEdit<DateTime>>(seq++);
            // A null from a non-nullable property is shown as DateTime.MinValue.
            builder.AddAttribute(seq++, "Date", (DateTime)(currentValue ?? DateTime.MinValue));
            builder.AddAttribute(seq++, "DateChanged", EventCallback.Factory.Create<DateTime>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }

        // The column's DisplayFormat is reused for the editor; the default shows minutes but not
        // seconds.
        builder.AddAttribute(seq++, "DisplayFormat", displayFormat ?? "yyyy-MM-dd HH:mm");
        builder.CloseComponent();
    }

    /// <summary>
    /// Same pattern as the DateTime editor for DateOnly fields, with a date-only default format.
    /// </summary>
    private void RenderDateOnlyEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, string? displayFormat = null)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;
        var currentValue = propertyInfo.GetValue(dataItem);

        if (isNullable)
        {
            builder.OpenComponent<DxDateEdit<DateOnly?>>(seq++);
            builder.AddAttribute(seq++, "Date", (DateOnly?)currentValue);
            builder.AddAttribute(seq++, "DateChanged", EventCallback.Factory.Create<DateOnly?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }
        else
        {
            builder.OpenComponent<DxDateEdit<DateOnly>>(seq++);
            // A null from a non-nullable property is shown as DateOnly.MinValue.
            builder.AddAttribute(seq++, "Date", (DateOnly)(currentValue ?? DateOnly.MinValue));
            builder.AddAttribute(seq++, "DateChanged", EventCallback.Factory.Create<DateOnly>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }

        builder.AddAttribute(seq++, "DisplayFormat", displayFormat ?? "yyyy-MM-dd");
        builder.CloseComponent();
    }

    /// <summary>
    /// The component's generic type must match the property type exactly, because the new value is
    /// written back with SetValue without conversion.
    /// </summary>
    private void RenderSpinIntEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;
        var currentValue = propertyInfo.GetValue(dataItem);

        if (isNullable)
        {
            builder.OpenComponent<DxSpinEdit<int?>>(seq++);
            builder.AddAttribute(seq++, "Value", (int?)currentValue);
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<int?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }
        else
        {
            builder.OpenComponent<DxSpinEdit<int>>(seq++);
            // A null from a non-nullable property is shown as 0.
            builder.AddAttribute(seq++, "Value", (int)(currentValue ?? 0));
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<int>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }

        builder.CloseComponent();
    }

    /// <summary>
    /// Same pattern as the int editor for decimal fields.
    /// </summary>
    private void RenderSpinDecimalEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;
        var currentValue = propertyInfo.GetValue(dataItem);

        if (isNullable)
        {
            builder.OpenComponent<DxSpinEdit<decimal?>>(seq++);
            builder.AddAttribute(seq++, "Value", (decimal?)currentValue);
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<decimal?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }
        else
        {
            builder.OpenComponent<DxSpinEdit<decimal>>(seq++);
            builder.AddAttribute(seq++, "Value", (decimal)(currentValue ?? 0m));
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<decimal>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }

        builder.CloseComponent();
    }

    /// <summary>
    /// Same pattern as the int editor for double fields.
    /// </summary>
    private void RenderSpinDoubleEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;
        var currentValue = propertyInfo.GetValue(dataItem);

        if (isNullable)
        {
            builder.OpenComponent<DxSpinEdit<double?>>(seq++);
            builder.AddAttribute(seq++, "Value", (double?)currentValue);
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<double?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }
        else
        {
            builder.OpenComponent<DxSpinEdit<double>>(seq++);
            builder.AddAttribute(seq++, "Value", (double)(currentValue ?? 0.0));
            builder.AddAttribute(seq++, "ValueChanged", EventCallback.Factory.Create<double>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                InvokeAsync(StateHasChanged);
            }));
        }

        builder.CloseComponent();
    }

    private void RenderTextBoxEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        // Shows the value as text, or an empty string for null.
        builder.OpenComponent<DxTextBox>(seq++);
        // Any non-string property reaching this editor is shown through ToString, and the string
        // typed back is converted to the property type before SetValue; text that does not
        // convert, e.g. for a long or a Guid property, is ignored.
        builder.AddAttribute(seq++, "Text", propertyInfo.GetValue(dataItem)?.ToString() ?? "");
        builder.AddAttribute(seq++, "TextChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            object? converted = v;
            // String and object properties take the typed text as it is; other types go through a
            // type converter.
            if (!propertyInfo.PropertyType.IsAssignableFrom(typeof(string)))
            {
                var underlying = Nullable.GetUnderlyingType(propertyInfo.PropertyType);
                try
                {
                    // For a nullable property, empty text stores null; for example, clearing a
                    // long? field sets it to null instead of failing to convert.
                    converted = underlying is not null && string.IsNullOrEmpty(v)
                        ? null
                        : System.ComponentModel.TypeDescriptor.GetConverter(underlying ?? propertyInfo.PropertyType).ConvertFromString(v);
                }
                catch
                {
                    // The change is dropped and no re-render is requested, so the property keeps
                    // its previous value.
                    return;
                }
            }
            propertyInfo.SetValue(dataItem, converted);
            InvokeAsync(StateHasChanged);
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Multi-line text editor for fields whose settings are memo settings and whose type none of
    /// the typed editors handle; the value is written back as a string.
    /// </summary>
    private void RenderMemoEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo)
    {
        builder.OpenComponent<DxMemo>(seq++);
        builder.AddAttribute(seq++, "Text", propertyInfo.GetValue(dataItem)?.ToString() ?? "");
        builder.AddAttribute(seq++, "TextChanged", EventCallback.Factory.Create<string>(this, v =>
        {
            propertyInfo.SetValue(dataItem, v);
            InvokeAsync(StateHasChanged);
        }));
        // A fixed height of three text rows.
        builder.AddAttribute(seq++, "Rows", 3);
        builder.CloseComponent();
    }

    #endregion

    #region ComboBox Editors

    /// <summary>
    /// Builds a real combo only for int, long and Guid properties. Any other key type gets a
    /// read-only text box showing the resolved item text, or the raw value's text.
    /// </summary>
    private void RenderComboBoxEditor(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, DxComboBoxSettings settings)
    {
        var currentValue = propertyInfo.GetValue(dataItem);
        // Nullable is removed so that both int and int? go to the int combo builder.
        var propertyType = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;

        // The combo item type is the element type of the IEnumerable<T> the data implements, e.g.
        // Item for List<Item>; for a non-generic collection it falls back to object.
        var itemType = settings.Data?.GetType().GetInterfaces().FirstOrDefault(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0] ?? typeof(object);

        if (propertyType == typeof(int))
        {
            RenderComboBoxInt(builder, ref seq, dataItem, propertyInfo, settings, itemType, currentValue);
        }
        else if (propertyType == typeof(long))
        {
            RenderComboBoxLong(builder, ref seq, dataItem, propertyInfo, settings, itemType, currentValue);
        }
        else if (propertyType == typeof(Guid))
        {
            RenderComboBoxGuid(builder, ref seq, dataItem, propertyInfo, settings, itemType, currentValue);
        }
        else
        {
            builder.OpenComponent<DxTextBox>(seq++);
            // When the current value is null, a fresh object matches no item, so the box falls
            // through to the empty string.
            builder.AddAttribute(seq++, "Text", ResolveComboBoxDisplayText(settings, currentValue ?? new object()) ?? currentValue?.ToString() ?? "");
            builder.AddAttribute(seq++, "ReadOnly", true);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Builds a DxComboBox over the data's item type and int or int? at runtime, because the item
    /// type is known only from the settings data.
    /// </summary>
    private void RenderComboBoxInt(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, DxComboBoxSettings settings, Type itemType, object? currentValue)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;

        // The value type argument must agree with the Value and ValueChanged types set below, so
        // the nullable check drives all three.
        var comboType = isNullable
            ? typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(int?))
            : typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(int));

        builder.OpenComponent(seq++, comboType);
        builder.AddAttribute(seq++, "Data", settings.Data);
        builder.AddAttribute(seq++, "ValueFieldName", settings.ValueFieldName);
        builder.AddAttribute(seq++, "TextFieldName", settings.TextFieldName);
        // A non-nullable property holding a value that is not an int is shown as 0.
        builder.AddAttribute(seq++, "Value", isNullable ? currentValue as int? : currentValue is int i ? i : 0);
        builder.AddAttribute(seq++, "ValueChanged", isNullable
            ? EventCallback.Factory.Create<int?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                // Runs as the component's own event callback, so StateHasChanged is called
                // directly.
                StateHasChanged();
            })
            : EventCallback.Factory.Create<int>(this, (Action<int>)(v =>
            {
                propertyInfo.SetValue(dataItem, v);
                StateHasChanged();
            })));
        // The clear button only makes sense for nullable properties; a non-nullable combo cleared
        // to default would write 0.
        builder.AddAttribute(seq++, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same construction as the int combo, typed for long or long?.
    /// </summary>
    private void RenderComboBoxLong(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, DxComboBoxSettings settings, Type itemType, object? currentValue)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;

        var comboType = isNullable
            ? typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(long?))
            : typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(long));

        builder.OpenComponent(seq++, comboType);
        builder.AddAttribute(seq++, "Data", settings.Data);
        builder.AddAttribute(seq++, "ValueFieldName", settings.ValueFieldName);
        builder.AddAttribute(seq++, "TextFieldName", settings.TextFieldName);
        // A non-nullable non-long value is shown as 0L.
        builder.AddAttribute(seq++, "Value", isNullable ? currentValue as long? : currentValue is long l ? l : 0L);
        builder.AddAttribute(seq++, "ValueChanged", isNullable
            ? EventCallback.Factory.Create<long?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                StateHasChanged();
            })
            : EventCallback.Factory.Create<long>(this, (Action<long>)(v =>
            {
                propertyInfo.SetValue(dataItem, v);
                StateHasChanged();
            })));
        builder.AddAttribute(seq++, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.CloseComponent();
    }

    /// <summary>
    /// Same construction as the int combo, typed for Guid or Guid?.
    /// </summary>
    private void RenderComboBoxGuid(RenderTreeBuilder builder, ref int seq, object dataItem, PropertyInfo propertyInfo, DxComboBoxSettings settings, Type itemType, object? currentValue)
    {
        var isNullable = Nullable.GetUnderlyingType(propertyInfo.PropertyType) is not null;

        var comboType = isNullable
            ? typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(Guid?))
            : typeof(DxComboBox<,>).MakeGenericType(itemType, typeof(Guid));

        builder.OpenComponent(seq++, comboType);
        builder.AddAttribute(seq++, "Data", settings.Data);
        builder.AddAttribute(seq++, "ValueFieldName", settings.ValueFieldName);
        builder.AddAttribute(seq++, "TextFieldName", settings.TextFieldName);
        // A non-nullable value that is not a Guid is shown as Guid.Empty.
        builder.AddAttribute(seq++, "Value", isNullable ? currentValue as Guid? : currentValue is Guid g ? g : Guid.Empty);
        builder.AddAttribute(seq++, "ValueChanged", isNullable
            ? EventCallback.Factory.Create<Guid?>(this, v =>
            {
                propertyInfo.SetValue(dataItem, v);
                StateHasChanged();
            })
            : EventCallback.Factory.Create<Guid>(this, (Action<Guid>)(v =>
            {
                propertyInfo.SetValue(dataItem, v);
                StateHasChanged();
            })));
        builder.AddAttribute(seq++, "ClearButtonDisplayMode", DataEditorClearButtonDisplayMode.Auto);
        builder.CloseComponent();
    }

    #endregion

    #region Cell Content & Links

    /// <summary>
    /// Read-only display of one cell: a link when the column is an MgGridDataColumn with a URL
    /// template and an item is given, otherwise a span whose title repeats the display text.
    /// </summary>
    private RenderFragment RenderCellContent(object? value, string displayText, DxGridDataColumn? column = null, object? dataItem = null)
    {
        return builder =>
        {
            var seq = 0;

            // Link column with a URL template and a data item -> link
            if (column is MgGridDataColumn mgColumn
                && !string.IsNullOrWhiteSpace(mgColumn.UrlLink)
                && dataItem is not null)
            {
                // The URL is filled in from the row item, so each row links to its own target.
                var url = MgGridDataColumn.BuildUrlFromTemplate(mgColumn.UrlLink, dataItem);
                builder.OpenElement(seq++, "a");
                builder.AddAttribute(seq++, "href", url);
                // Opens in a new browser tab so the panel keeps its state.
                builder.AddAttribute(seq++, "target", "_blank");
                builder.AddAttribute(seq++, "class", "mg-info-panel-link");
                builder.AddAttribute(seq++, "title", displayText);
                builder.AddContent(seq++, displayText);
                builder.CloseElement();
                return;
            }

            builder.OpenElement(seq++, "span");
            builder.AddAttribute(seq++, "class", "mg-info-panel-value");
            builder.AddAttribute(seq++, "title", displayText);

            // A boolean is shown as a check or close icon instead of text, while the tooltip still
            // carries the formatted text.
            if (value is bool b)
            {
                builder.OpenElement(seq++, "span");
                builder.AddAttribute(seq++, "class", b ? "dx-icon dx-icon-check" : "dx-icon dx-icon-close");
                builder.CloseElement();
            }
            else
            {
                builder.AddContent(seq++, displayText);
            }

            builder.CloseElement();
        };
    }

    #endregion

    #endregion

    #endregion

    #region IInfoPanelBase Implementation

    /// <summary>
    /// Switches the panel to a new row and always leaves edit mode. Passing a null item shows the
    /// empty state with no columns.
    /// </summary>
    public void RefreshData(IMgGridBase grid, object? dataItem, int visibleIndex = -1)
    {
        ArgumentNullException.ThrowIfNull(grid);

        _currentGrid = grid;
        _currentDataItem = dataItem;
        _focusedRowVisibleIndex = visibleIndex;
        _isEditMode = false;
        _editModel = null;

        // Columns are looked up by the item's runtime type, so moving between rows of one type
        // reuses the same list.
        if (_currentGrid is not null && _currentDataItem is not null)
        {
            var dataItemType = _currentDataItem.GetType();
            _allDataColumns = GetAllDataColumnsCached(dataItemType, _currentGrid);
        }
        else
        {
            _allDataColumns = new List<DxGridDataColumn>();
        }

        // Coalesces repeated calls: while a render is queued, later calls only update the fields
        // and the queued render shows the latest state. The item passed to OnDataItemChanged is
        // the one captured by the call that queued it.
        if (!_pendingStateChange)
        {
            _pendingStateChange = true;
            InvokeAsync(async () =>
            {
                // The flag is cleared before rendering, so a call made during the render or the
                // callback queues a fresh render.
                _pendingStateChange = false;
                StateHasChanged();
                // Raised after the state change is requested, so handlers see the panel already
                // updated.
                await OnDataItemChanged.InvokeAsync(dataItem);
            });
        }
    }

    /// <summary>
    /// Starts editing: the edit model becomes both the active item and the current item, and its
    /// columns replace the current list. Changes made in the editors are written straight into this
    /// object.
    /// </summary>
    public void SetEditMode(IMgGridBase grid, object editModel)
    {
        ArgumentNullException.ThrowIfNull(grid);
        ArgumentNullException.ThrowIfNull(editModel);

        _currentGrid = grid;
        _editModel = editModel;
        _isEditMode = true;
        _currentDataItem = _editModel;

        var editModelType = _editModel.GetType();
        // Uses the edit model's own type, which may differ from the row item type and so get its
        // own column list.
        _allDataColumns = GetAllDataColumnsCached(editModelType, _currentGrid);

        // Uses the same coalescing flag as RefreshData, but raises no OnDataItemChanged.
        if (!_pendingStateChange)
        {
            _pendingStateChange = true;
            InvokeAsync(() =>
            {
                _pendingStateChange = false;
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Leaves edit mode but keeps the grid, columns and current item, so the panel goes on showing
    /// the object that was being edited.
    /// </summary>
    public void ClearEditMode()
    {
        _isEditMode = false;
        _editModel = null;

        if (!_pendingStateChange)
        {
            _pendingStateChange = true;
            InvokeAsync(() =>
            {
                _pendingStateChange = false;
                StateHasChanged();
            });
        }
    }

    /// <summary>
    /// Resets every field to the empty state. It renders at once instead of going through the
    /// coalescing flag and raises no OnDataItemChanged; the caches are kept.
    /// </summary>
    public void Clear()
    {
        _currentGrid = null;
        _currentDataItem = null;
        _focusedRowVisibleIndex = -1;
        _allDataColumns = new List<DxGridDataColumn>();
        _isEditMode = false;
        _editModel = null;
        StateHasChanged();
    }

    /// <summary>
    /// Releases the JS sticky handler only if it was set up. Failures are ignored, since the JS
    /// side may already be gone while the component is torn down.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (_isJsInitialized)
        {
            try
            {
                await JSRuntime.InvokeVoidAsync("MgGridInfoPanel.disposeSticky", _panelElement);
            }
            catch
            {
                // ignored
            }
        }
        // Clear lookup caches.
        _editSettingsCache.Clear();
        // Clearing drops the cached lists and settings along with the items they refer to.
        _columnsCache.Clear();
        _comboBoxTextCache.Clear();
    }

    #endregion

    #region JavaScript Initialization

    /// <summary>
    /// Registration and JS setup happen once, after the first render, when the element reference
    /// has been captured.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            // Registers with the cascading wrapper so it can call RefreshData, SetEditMode and the
            // other methods on this panel.
            GridWrapper?.RegisterInfoPanel(this);
            await InitializeStickyAsync();
        }
    }

    /// <summary>
    /// A JSException leaves _isJsInitialized false, so the panel still works, just without the
    /// sticky behaviour, and dispose skips the JS call.
    /// </summary>
    private async Task InitializeStickyAsync()
    {
        try
        {
            await JSRuntime.InvokeVoidAsync(
                "MgGridInfoPanel.initSticky",
                _panelElement,
                DefaultTopOffset);
            _isJsInitialized = true;
        }
        catch (JSException)
        {
            // JS initialization failed - sticky positioning won't work but component will still function
        }
    }

    #endregion
}
