/*
 * Lists the three edit states a grid exposes through GridEditState.
 */
namespace TaldeLix.Blazor.Components.Components.Grids;

public enum MgGridEditState
{
    None,
    New,
    Edit,
}
