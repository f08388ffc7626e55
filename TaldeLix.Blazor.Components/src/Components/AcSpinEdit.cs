/*
 * Subclasses DevExpress DxSpinEdit for value type T, adding no members.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcSpinEdit<T> : DxSpinEdit<T>
{
    public AcSpinEdit() : base() { }
}
