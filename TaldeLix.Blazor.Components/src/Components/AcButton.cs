/*
 * Subclasses the DevExpress DxButton unchanged; the constructor only calls the base.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcButton : DxButton
{
    public AcButton() : base() { }
}
