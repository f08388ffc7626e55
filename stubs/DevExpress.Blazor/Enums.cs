// Stand-in for the UI component vendor's Blazor library: the enums its parameters take, with the
// members the project uses.
namespace DevExpress.Blazor;

/// <summary>
/// Members and their numbers follow only what this project uses, so an unset parameter takes the
/// first member listed here, which may not be the library's default.
/// </summary>
public enum AccordionExpandCollapseAction { HeaderClick }
public enum AccordionExpandMode { Multiple }
public enum BindValueMode { OnLostFocus, OnInput }
public enum ButtonRenderStyle { Primary, Secondary }
public enum CaptionPosition { Horizontal, Vertical }
public enum DataEditorClearButtonDisplayMode { Auto, Never }
public enum DatePickerDisplayMode { Inline, Spin }
public enum DropDownTriggerMode { Focus, ManualAndBuildInButton }
public enum GridColumnResizeMode { NextColumn }
public enum GridColumnSortOrder { Ascending, Descending }
public enum GridDetailExpandButtonDisplayMode { Auto, Never }
public enum GridDetailRowDisplayMode { Auto, Never }
public enum GridEditMode { EditRow, PopupEditForm }
public enum GridEditNewRowPosition { Top, FixedOnTop }
public enum GridElementType { DataRow, DataCell, DetailContent, EditRow, FilterCell, GroupRow }
public enum GridFilterMenuButtonDisplayMode { Always, Never }
public enum GridSummaryItemType { Count, Sum }
public enum GridTextAlignment { Left }
public enum HorizontalAlignment { Right }
public enum LayoutAnimationType { ZoomIn }
public enum ListRenderMode { Entire }
public enum ListSearchFilterCondition { Contains }
public enum ListSearchMode { AutoSearch }
public enum ListSearchTextParseMode { Default, GroupWordsByAnd }
public enum MessageBoxRenderStyle { Info, Warning, Danger }
public enum Orientation { Horizontal }
public enum SizeMode { Small, Large }
public enum TabsRenderMode { OnDemand, Server }
public enum ToastAnimationType { Fade }
public enum ToastRenderStyle { Accent }
public enum ToolbarRenderStyleMode { Plain }
public enum VerticalEdge { Top }
public enum WaitIndicatorAnimationType { Spin }
