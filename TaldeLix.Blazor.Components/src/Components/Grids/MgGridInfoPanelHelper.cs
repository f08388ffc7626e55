/*
 * Declares an empty class with no members in the grids namespace.
 */
using DevExpress.Blazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace TaldeLix.Blazor.Components.Components.Grids;

public class MgGridInfoPanelHelper
{

}
