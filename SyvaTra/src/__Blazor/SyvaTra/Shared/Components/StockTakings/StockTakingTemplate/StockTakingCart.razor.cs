/*
 * Opens a PalletItemComponent<TPalletItem> and sets its parameters, so the pallet item argument
 * alone lets C# infer the component's type argument. Each value is paired with a sequence number
 * that the caller supplies, which keeps frames aligned between renders. This helper shares a
 * partial TypeInference class with the modal's combo box helpers.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Components.StockTakings.StockTakingTemplate
{
    internal static partial class TypeInference
    {
        /// <summary>
        /// Whatever constraints PalletItemComponent puts on its type argument must be met by these
        /// ones, or the OpenComponent call below won't compile.
        /// </summary>
        public static void CreatePalletItemComponent_2<TPalletItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Boolean __arg0, int __seq1, global::System.Int32 __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, TPalletItem __arg3, int __seq4, global::System.Int32 __arg4, int __seq5, global::System.Nullable<global::System.Int32> __arg5, int __seq6, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg6, int __seq7, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg7) where TPalletItem : class, global::DraleLix.Common.Interfaces.IMeasuringItemPalletBase
        {
            __builder.OpenComponent<global::SyvaTra.Shared.Components.PalletItemComponent<TPalletItem>>(seq);
            __builder.AddComponentParameter(__seq0, "IsMeasurable", __arg0);
            __builder.AddComponentParameter(__seq1, "MeasuringIndex", __arg1);
            __builder.AddComponentParameter(__seq2, "Editable", __arg2);
            __builder.AddComponentParameter(__seq3, "PalletItem", __arg3);
            __builder.AddComponentParameter(__seq4, "ProductId", __arg4);
            __builder.AddComponentParameter(__seq5, "AddOrUpdateSignalRTag", __arg5);
            __builder.AddComponentParameter(__seq6, "OnPalletItemSaved", __arg6);
            __builder.AddComponentParameter(__seq7, "OnPalletItemValueChanged", __arg7);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
