using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components.Grids;

public interface IMgGridBase : IGrid
{
    /// <summary>
    /// Exposed so code reacting to grid changes can check whether the grid is currently syncing.
    /// </summary>
    bool IsSyncing { get; }
    string Caption { get; set; }

    MgGridEditState GridEditState { get; }
    /// <summary>
    /// Null for a top-level grid; GetRootGrid walks up to the outermost grid.
    /// </summary>
    IMgGridBase? ParentGrid { get; }
    IMgGridBase GetRootGrid();

    void StepPrevRow();
    void StepNextRow();

    IInfoPanelBase? InfoPanelInstance { get; }
    bool IsFullscreen { get; }
    
    /// <summary>
    /// Egyedi azonosító a grid layout perzisztenciához
    /// </summary>
    string AutomaticLayoutStorageKey { get; }
    
    void ToggleFullscreen();
    
    /// <summary>
    /// Mentés user-specifikus layout-ot
    /// </summary>
    Task SaveUserLayoutAsync();
    
    /// <summary>
    /// Betöltés user-specifikus layout-ot
    /// </summary>
    Task LoadUserLayoutAsync();
    
    /// <summary>
    /// Reset layout - törli user layout-ját és revert-ol alapértelmezetten
    /// </summary>
    Task ResetLayoutAsync();
    
    /// <summary>
    /// Ellenőrzi, hogy van-e elmentett user layout
    /// </summary>
    Task<bool> HasUserLayoutAsync();
}
