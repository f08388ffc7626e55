namespace TaldeLix.Blazor.Components.Components.Grids;

/// <summary>
/// What the info panel's templates render: the row shown and whether the grid is editing it.
/// </summary>
public record InfoPanelContext(object? DataItem, bool IsEditMode);
