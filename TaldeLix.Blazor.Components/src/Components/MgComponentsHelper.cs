/*
 * Declares a class with no members, so its instances carry no state or behavior.
 */
using TaldeLix.Blazor.Components.Services;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Runtime.CompilerServices;

namespace TaldeLix.Blazor.Components.Components;


public class MgComponentsHelper
{
}
