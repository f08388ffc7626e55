/*
 * Subclasses DevExpress DxComboBox for the same data and value types, unchanged.
 */
using DevExpress.Blazor;

namespace TaldeLix.Blazor.Components.Components;

public class AcComboBox<TData, TValue> : DxComboBox<TData, TValue>
{
    public AcComboBox() : base() { }
}
