/*
 * Declares MgGridHelper as an internal class with no members or state.
 */
namespace TaldeLix.Blazor.Components.Components.Grids;

internal class MgGridHelper
{
}
