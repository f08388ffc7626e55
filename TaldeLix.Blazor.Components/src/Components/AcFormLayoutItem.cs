/*
 * Subclasses the DevExpress DxFormLayoutItem unchanged; the constructor only calls the base.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcFormLayoutItem : DxFormLayoutItem
{
    public AcFormLayoutItem() : base() { }
}
