/*
 * Declares a class whose only method, Execute, has an empty body.
 */
namespace TaldeLix.Blazor.Components;

public class _Imports
{
   protected void Execute() { }
}
