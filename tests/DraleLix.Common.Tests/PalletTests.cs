/*
 * Covers OrderItemPallet and ShippingItem on their own: weights rounded as they are set, net
 * weight computed from gross, pallet and tare weights, validity of the measuring values by
 * measurability, the status steps, and shipping item totals summed from the pallets.
 */
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using DraleLix.Common.Helpers;

namespace DraleLix.Common.Tests;

public class PalletTests
{
    /// <summary>
    /// Shared with OrderTests. Net comes out as gross − 25 − 0.5 × trays, so 130 gives 100 at 10
    /// trays.
    /// </summary>
    internal static OrderItemPallet Pallet(double gross, int trays = 10) =>
        new() { OrderItemId = 1, TrayQuantity = trays, TareWeight = 0.5, PalletWeight = 25, GrossWeight = gross };

    [Fact]
    public void Weights_round_on_set_and_net_weight_is_computed()
    {
        var pallet = new OrderItemPallet { TrayQuantity = 10, TareWeight = 0.46, PalletWeight = 24.6, GrossWeight = 130.04 };

        // 0.46 becomes 0.5, 24.6 becomes 25 and 130.04 becomes 130. Net is 130 − 25 − 10 × 0.5 =
        // 100, and it can only be read.
        Assert.Equal((0.5, 25d, 130d, 100d), (pallet.TareWeight, pallet.PalletWeight, pallet.GrossWeight, pallet.NetWeight));
        Assert.Throws<Exception>(() => pallet.NetWeight = 1);
    }

    [Fact]
    public void Measuring_values_are_valid_by_measurability()
    {
        var weighed = Pallet(130);
        var box = new OrderItemPallet { OrderItemId = 1, TrayQuantity = 10 };

        Assert.True(weighed.IsValidMeasuringValues(true));
        Assert.False(weighed.IsValidMeasuringValues(false));
        Assert.True(box.IsValidMeasuringValues(false));
        Assert.False(box.IsValidMeasuringValues(true));
        // Without an OrderItemId a pallet is invalid whether or not the product is measurable.
        Assert.False(new OrderItemPallet { TrayQuantity = 10 }.IsValidMeasuringValues(false));

        weighed.SetupCustomItemPalletMeauringValues(false);
        Assert.Equal((0d, 0d, true), (weighed.GrossWeight, weighed.NetWeight, weighed.IsMeasured));
    }

    [Fact]
    public void Status_goes_from_not_started_to_audited()
    {
        var pallet = Pallet(130);
        Assert.Equal(MeasuringStatus.NotStarted, pallet.MeasuringStatus);

        pallet.Id = 5;
        Assert.Equal(MeasuringStatus.Started, pallet.MeasuringStatus);

        pallet.IsMeasured = true;
        Assert.Equal(MeasuringStatus.Finnished, pallet.MeasuringStatus);
        Assert.False(pallet.IsAudited);

        pallet.RevisorId = 3;
        Assert.True(pallet.IsAudited);
        Assert.Equal(MeasuringStatus.Audited, pallet.MeasuringStatus);
    }

    [Fact]
    public void Shipping_item_totals_come_from_its_pallets()
    {
        var item = new ShippingItem
        {
            IsMeasurable = true,
            ShippingItemPallets =
            [
                new() { ShippingItemId = 1, TrayQuantity = 10, TareWeight = 0.5, PalletWeight = 25, GrossWeight = 130 },
                new() { Id = 2, ShippingItemId = 1, TrayQuantity = 5, GrossWeight = 60 },
            ],
        };
        Assert.False(item.IsValidMeasuringValues());
        Assert.Equal(MeasuringStatus.Started, item.MeasuringStatus);

        item.SetShippingItemTotalMeasuringValues();

        // 10 + 5 trays. Net is 100 from the first pallet plus 60 from the second, which has no
        // pallet or tare weight. Gross is 130 + 60.
        Assert.Equal((15, 160d, 190d), (item.MeasuredQuantity, item.MeasuredNetWeight, item.MeasuredGrossWeight));
        Assert.True(item.IsValidMeasuringValues());

        item.IsMeasurable = false;
        item.MeasuredNetWeight = item.MeasuredGrossWeight = 0;
        Assert.True(item.IsValidMeasuringValues());
        item.IsMeasured = true;
        Assert.Equal(MeasuringStatus.Finnished, item.MeasuringStatus);
    }
}
