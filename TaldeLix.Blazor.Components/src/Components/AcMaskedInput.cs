/*
 * Subclasses DevExpress DxMaskedInput for value type T, adding no members.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcMaskedInput<T> : DxMaskedInput<T>
{
    public AcMaskedInput() : base() { }
}
