/*
 * Opens a PalletItemComponent<TPalletItem> with measuring state, the pallet item, a product id, an
 * optional tag and two async callbacks, inferring TPalletItem from the item argument. Unlike the
 * stock-taking helper it passes no Editable parameter, so this call leaves that property
 * unassigned.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Pages.MeasuringIn
{
    internal static partial class TypeInference
    {
        public static void CreatePalletItemComponent_4<TPalletItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Boolean __arg0, int __seq1, global::System.Int32 __arg1, int __seq2, TPalletItem __arg2, int __seq3, global::System.Int32 __arg3, int __seq4, global::System.Nullable<global::System.Int32> __arg4, int __seq5, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg5, int __seq6, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg6) where TPalletItem : class, global::DraleLix.Common.Interfaces.IMeasuringItemPalletBase
        {
            __builder.OpenComponent<global::SyvaTra.Shared.Components.PalletItemComponent<TPalletItem>>(seq);
            __builder.AddComponentParameter(__seq0, "IsMeasurable", __arg0);
            __builder.AddComponentParameter(__seq1, "MeasuringIndex", __arg1);
            __builder.AddComponentParameter(__seq2, "PalletItem", __arg2);
            __builder.AddComponentParameter(__seq3, "ProductId", __arg3);
            __builder.AddComponentParameter(__seq4, "AddOrUpdateSignalRTag", __arg4);
            // These callbacks are plain Func delegates rather than EventCallback, so calling them
            // does not by itself re-render the component that supplied them.
            __builder.AddComponentParameter(__seq5, "OnPalletItemSaved", __arg5);
            __builder.AddComponentParameter(__seq6, "OnPalletItemValueChanged", __arg6);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
