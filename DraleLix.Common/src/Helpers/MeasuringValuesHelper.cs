/*
 * Rolls a shipping item's pallet weighings up into its measured totals: the extension method
 * writes onto the item the sums that the tuple method computes.
 */
using DraleLix.Common.Entities;

namespace DraleLix.Common.Helpers;

public static class MeasuringValuesHelper
{
    public static void SetShippingItemTotalMeasuringValues(this ShippingItem? shippingItem)
    {
        if (shippingItem == null)
            return;

        var (measuredQuantity, measuredNetWeight, measuredGrossWeight) = GetTotalNetAndGrossWeightFromPallets(shippingItem);

        shippingItem.MeasuredQuantity = measuredQuantity;
        shippingItem.MeasuredNetWeight = measuredNetWeight;
        shippingItem.MeasuredGrossWeight = measuredGrossWeight;
    }

    public static (int measuredQuantity, double totalMeasuredNetWeight, double totalMeasuredGrossWeight) GetTotalNetAndGrossWeightFromPallets(ShippingItem? shippingItem)
    {
        if (shippingItem?.ShippingItemPallets == null)
            return (0, 0, 0);

        var totalMeasuredQuantity = 0;
        double totalMeasuredNetWeight = 0;
        double totalMeasuredGrossWeight = 0;

        // Every pallet is counted, whether measured or not. Sums are rounded once at the end, so
        // net weights of 95.5 and 40.2 give 135.7. A null item or a null pallet list gives zeros.
        foreach (var pallet in shippingItem.ShippingItemPallets)
        {
            totalMeasuredQuantity += pallet.TrayQuantity;
            totalMeasuredNetWeight += pallet.NetWeight;
            totalMeasuredGrossWeight += pallet.GrossWeight;
        }

        return (totalMeasuredQuantity, Math.Round(totalMeasuredNetWeight, 1), Math.Round(totalMeasuredGrossWeight, 1));
    }
}
