/*
 * Contract for an info panel that a grid drives through edit-mode and refresh calls.
 */
namespace TaldeLix.Blazor.Components.Components.Grids;


public interface IInfoPanelBase
{
    void ClearEditMode();
    void SetEditMode(IMgGridBase grid, object editModel);
    void RefreshData(IMgGridBase grid, object dataItem, int visibleIndex = -1);
}
