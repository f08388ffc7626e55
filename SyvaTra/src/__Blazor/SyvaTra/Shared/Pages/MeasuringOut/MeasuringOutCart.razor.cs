/*
 * Opens a PalletItemComponent<TPalletItem> with the widest parameter set of the pallet helpers.
 * Besides measuring state, editability, the item, the product id and the tag, it passes a maximum
 * tray quantity and four async callbacks, including ones for save-or-audit clicks and for audits.
 * C# infers TPalletItem from the item argument, and the constraint must satisfy whatever
 * PalletItemComponent requires.
 */
#pragma warning disable 1591

namespace __Blazor.SyvaTra.Shared.Pages.MeasuringOut
{
    internal static partial class TypeInference
    {
        public static void CreatePalletItemComponent_3<TPalletItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Boolean __arg0, int __seq1, global::System.Int32 __arg1, int __seq2, global::System.Boolean __arg2, int __seq3, TPalletItem __arg3, int __seq4, global::System.Int32 __arg4, int __seq5, global::System.Nullable<global::System.Int32> __arg5, int __seq6, global::System.Nullable<global::System.Int32> __arg6, int __seq7, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg7, int __seq8, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg8, int __seq9, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg9, int __seq10, global::System.Func<TPalletItem,global::System.Threading.Tasks.Task> __arg10) where TPalletItem : class, global::DraleLix.Common.Interfaces.IMeasuringItemPalletBase
        {
            __builder.OpenComponent<global::SyvaTra.Shared.Components.PalletItemComponent<TPalletItem>>(seq);
            __builder.AddComponentParameter(__seq0, "IsMeasurable", __arg0);
            __builder.AddComponentParameter(__seq1, "MeasuringIndex", __arg1);
            __builder.AddComponentParameter(__seq2, "Editable", __arg2);
            __builder.AddComponentParameter(__seq3, "PalletItem", __arg3);
            __builder.AddComponentParameter(__seq4, "ProductId", __arg4);
            // MaxTrayQuantity and AddOrUpdateSignalRTag are both int?, so swapping __arg5 and
            // __arg6 at a call site would compile without complaint; their positions matter.
            __builder.AddComponentParameter(__seq5, "MaxTrayQuantity", __arg5);
            __builder.AddComponentParameter(__seq6, "AddOrUpdateSignalRTag", __arg6);
            // All four Func callbacks share one type as well, so only their position tells them
            // apart.
            __builder.AddComponentParameter(__seq7, "OnPalletItemSaveOrAuditClick", __arg7);
            __builder.AddComponentParameter(__seq8, "OnPalletItemSaved", __arg8);
            __builder.AddComponentParameter(__seq9, "OnPalletItemValueChanged", __arg9);
            __builder.AddComponentParameter(__seq10, "OnPalletItemAudited", __arg10);
            __builder.CloseComponent();
        }
    }
}
#pragma warning restore 1591
