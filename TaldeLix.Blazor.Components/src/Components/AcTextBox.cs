/*
 * Subclasses the DevExpress DxTextBox editor unchanged, adding no members.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcTextBox : DxTextBox
{
    public AcTextBox() : base() { }
}
