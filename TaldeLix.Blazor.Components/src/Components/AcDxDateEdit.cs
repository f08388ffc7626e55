/*
 * Subclasses DevExpress DxDateEdit for value type T, adding no members.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcDxDateEdit<T> : DxDateEdit<T>
{
    public AcDxDateEdit() : base() { }
}
