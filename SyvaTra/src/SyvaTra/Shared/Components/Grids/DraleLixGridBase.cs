/*
 * Generic base for the grids, bound to a SignalR-fed observable source with int keys and a
 * LoggerClient. It saves layouts under the logged-in customer's Id and styles rows through a
 * CustomizeElement handler. Two flags make setup run only on the first pass of
 * SetParametersAsyncCore and OnParametersSet, so later parameter updates keep what the user or a
 * subclass changed.
 */
using TaldeLix.Blazor.Components.Components.Grids;
using DevExpress.Blazor;
using DraleLix.Common.Models;
using SyvaTra.Shared.Services.Loggers;
using SyvaTra.Shared.Services.SignalRs;
using Microsoft.AspNetCore.Components;
using TaldeLix.Core.Interfaces;

namespace SyvaTra.Shared.Components.Grids;

/// <summary>
/// Shared defaults for every grid: key field Id, row styling, and paging and filter settings
/// applied on the first parameter pass. Master grids get search, grouping, filters and detail
/// rows.
/// </summary>
public class DraleLixGridBase<TDataItem> : MgGridBase<SignalRDataSourceObservable<TDataItem>, TDataItem, int, LoggerClient> where TDataItem : class, IId<int>
{
    /// <summary>
    /// Set after the first SetParametersAsyncCore, so OnCustomizeElement is subscribed only once;
    /// without it every parameter pass would add another subscription and the handler would run
    /// repeatedly.
    /// </summary>
    private bool _isFirstInitializeParameterCore;
    /// <summary>
    /// Keeps the defaults in OnParametersSet from being reapplied, so a page size picked in the
    /// selector or a toggled panel survives later parameter updates.
    /// </summary>
    private bool _isFirstInitializeParameters;

    [Inject] public required LoggedInModel LoggedInModel { get; set; }

    public bool PreRendered { get; set; }

    /// <summary>
    /// Falls back to 0 when no customer is attached to the logged-in model.
    /// </summary>
    protected override int GetLayoutUserId() => LoggedInModel.CustomerDto?.Id ?? 0;

    /// <summary>
    /// The checks are independent and later ones assign CssClass outright, so for a
    /// non-administrator an odd master row ends up with "hideDetailButton" rather than " alt-item".
    /// Striping applies to visible indexes 1, 3, 5 and so on, and only when the row is neither
    /// selected nor focused.
    /// </summary>
    protected void OnCustomizeElement(GridCustomizeElementEventArgs e)
    {
        if (IsMasterGrid && e.ElementType == GridElementType.DataRow && e.VisibleIndex % 2 == 1 && !e.Grid.IsRowSelected(e.VisibleIndex) && !e.Grid.IsRowFocused(e.VisibleIndex))
        {
            e.CssClass = " alt-item";
        }

        if (e.ElementType == GridElementType.DataRow && !LoggedInModel.IsAdministrator)
        {
            e.CssClass = "hideDetailButton";
        }

        if (e.ElementType == GridElementType.DetailContent)
        {
            e.Style = "background-color: #E6E6E6;";
        }
    }

    protected override async Task SetParametersAsyncCore(ParameterView parameters)
    {
        // Base runs first so incoming parameters such as IsMasterGrid are already applied before
        // the one-time setup reads them.
        await base.SetParametersAsyncCore(parameters);
        if (!_isFirstInitializeParameterCore)
        {
            this.KeyFieldName = "Id";
            this.CustomizeElement += OnCustomizeElement;
            
            _isFirstInitializeParameterCore = true;
        }
    }

    protected override void OnParametersSet()
    {
        base.OnParametersSet();
        if (!_isFirstInitializeParameters)
        {
            SizeMode = DevExpress.Blazor.SizeMode.Small;
            
            ShowGroupPanel = IsMasterGrid;
            ShowSearchBox = IsMasterGrid;

            ShowFilterRow = IsMasterGrid;
            FilterMenuButtonDisplayMode = IsMasterGrid ? GridFilterMenuButtonDisplayMode.Always : GridFilterMenuButtonDisplayMode.Never;

            DetailRowDisplayMode = IsMasterGrid ? GridDetailRowDisplayMode.Auto : GridDetailRowDisplayMode.Never;
            DetailExpandButtonDisplayMode = IsMasterGrid ? GridDetailExpandButtonDisplayMode.Auto : GridDetailExpandButtonDisplayMode.Never;

            TextWrapEnabled = false;
            AllowSelectRowByClick = true;
            HighlightRowOnHover = true;

            AutoCollapseDetailRow = true;
            AutoExpandAllGroupRows = false;

            PagerVisible = true;
            // SizeMode was just set to Small, so a master grid gets 20 rows per page and a detail
            // grid gets 10.
            PageSize = IsMasterGrid ? (SizeMode == DevExpress.Blazor.SizeMode.Small ? 20 : 15) : 10;

            AllowColumnReorder = true;
            AllowGroup = IsMasterGrid;
            
            AllowSort = true;
            
            EditMode = GridEditMode.PopupEditForm;
            FocusedRowEnabled = true;

            ColumnResizeMode = GridColumnResizeMode.NextColumn;
            PageSizeSelectorVisible = true;
            
            _isFirstInitializeParameters = true;
        }
    }

    protected override void OnAfterRender(bool firstRender)
    {
        base.OnAfterRender(firstRender);
    }
}
