/*
 * Subclasses the DevExpress DxMemo editor unchanged, adding no members.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcMemo : DxMemo
{
    public AcMemo() : base() { }
}
