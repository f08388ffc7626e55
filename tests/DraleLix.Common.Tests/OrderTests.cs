/*
 * Exercises the order-side DTOs. An order item built over pallets sums their trays and weights and
 * checks the average weight against the product's attributes. Measuring status rolls up from
 * pallet to item to order, and the order grants measuring access to its owner and to revisors.
 * Generic attributes read back as typed values under a comma-decimal culture. Attributes and Item
 * build the inputs, and PalletTests.Pallet supplies pallets with a 0.5 kg tare a tray on a 25 kg
 * pallet.
 */
using System.Globalization;
using DraleLix.Common.Dtos;
using DraleLix.Common.Entities;
using DraleLix.Common.Enums;
using Mango.Nop.Core.Extensions;
using Mango.Nop.Core.Utils;
using Nop.Core.Domain.Orders;

namespace DraleLix.Common.Tests;

public class OrderTests
{
    static List<GenericAttributeDto> Attributes(params (string Key, string Value)[] values) =>
        values.Select(x => new GenericAttributeDto { Key = x.Key, Value = x.Value }).ToList();

    /// <summary>
    /// The pallets go by reference into a new list, so a test that changes a pallet after building
    /// the item sees the change in the item's status.
    /// </summary>
    static OrderItemDto Item(params OrderItemPallet[] pallets) => new()
    {
        Id = 1,
        Quantity = 20,
        ProductDto = new ProductDto { GenericAttributes = Attributes(("IsMeasurable", "True"), ("AverageWeight", "10"), ("AverageWeightTreshold", "5")) },
        OrderItemPallets = [.. pallets],
    };

    [Fact]
    public void Order_item_sums_its_pallets_and_checks_the_average_weight()
    {
        var item = Item(PalletTests.Pallet(130), PalletTests.Pallet(132));

        // Net per pallet is gross − 25 − 10 × 0.5, which gives 100 and 102. That makes 202 net,
        // 262 gross and 20 trays, so 202 / 20 = 10.1 a tray.
        Assert.Equal((20, 202d, 262d, 10.1), (item.TrayQuantity, item.NetWeight, item.GrossWeight, item.AverageWeight));
        Assert.True(item.AverageWeightIsValid);

        // The item reads the attribute on each access. The 0.1 kg gap is 1 % of 10, inside a
        // threshold of 5 but outside 0.5; an absolute 0.5 kg threshold would still pass.
        item.ProductDto.GenericAttributes.Single(x => x.Key == "AverageWeightTreshold").Value = "0.5";
        Assert.False(item.AverageWeightIsValid);
    }

    [Fact]
    public void Order_item_status_follows_its_pallets()
    {
        var pallets = new[] { PalletTests.Pallet(130), PalletTests.Pallet(132) };
        var item = Item(pallets);
        Assert.Equal(MeasuringStatus.NotStarted, item.MeasuringStatus);

        pallets[0].Id = 1;
        Assert.Equal(MeasuringStatus.Started, item.MeasuringStatus);

        // Bumping each Id keeps every pallet stored (non-zero Id) while marking all of them
        // measured.
        foreach (var pallet in pallets) (pallet.Id, pallet.IsMeasured) = (pallet.Id + 1, true);
        Assert.True(item.IsMeasured);
        Assert.Equal(MeasuringStatus.Finnished, item.MeasuringStatus);

        foreach (var pallet in pallets) pallet.RevisorId = 9;
        Assert.Equal(MeasuringStatus.Audited, item.MeasuringStatus);
    }

    [Fact]
    public void Order_is_measured_complete_and_open_to_its_owner_and_revisors()
    {
        var pallet = PalletTests.Pallet(130, trays: 20);
        (pallet.Id, pallet.IsMeasured) = (1, true);
        var order = new OrderDto(5) { GenericAttributes = Attributes(("MeasurementOwnerId", "7")) };
        order.InitializeOrderItemDtos([Item(pallet)]);

        Assert.True(order.IsMeasured);
        Assert.False(order.IsComplete);
        Assert.Equal(MeasuringStatus.Finnished, order.MeasuringStatus);
        Assert.True(order.HasMeasuringAccess(7));
        Assert.False(order.HasMeasuringAccess(8));
        Assert.True(order.HasMeasuringAccess(8, isRevisorUser: true));

        // Completion alone makes the order Audited and takes access away from its owner, though no
        // pallet has a RevisorId.
        order.OrderStatus = OrderStatus.Complete;
        Assert.Equal((int)OrderStatus.Complete, order.OrderStatusId);
        Assert.True(order.IsComplete);
        Assert.False(order.HasMeasuringAccess(7));
        Assert.Equal(MeasuringStatus.Audited, order.MeasuringStatus);
    }

    [Fact]
    public void Generic_attributes_read_as_typed_values_in_any_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        // Under a culture with a comma decimal separator, "0.5" and "1.5" must still parse, so the
        // parsing cannot depend on the current culture. The finally block restores the caller's
        // culture.
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = comma;
        try
        {
            var order = new OrderDto { GenericAttributes = Attributes(("DateOfReceipt", "2024-05-06 08:30:00"), ("RevisorId", "12"), ("Blank", " ")) };
            var product = new ProductDto { GenericAttributes = Attributes(("Tare", "0.5")) };

            Assert.Equal(new DateTime(2024, 5, 6, 8, 30, 0), order.DateOfReceipt);
            Assert.Equal((12, 0, 0.5), (order.RevisorId, order.MeasurementOwnerId, product.Tare));
            // A blank value falls back to the given default, just as the missing
            // MeasurementOwnerId reads as 0.
            Assert.Equal(3, order.GenericAttributes.GetValueOrDefault("Blank", 3));
            Assert.True(order.GenericAttributes.TryGetValue<int>("RevisorId", out var revisorId) && revisorId == 12);
            Assert.False(order.GenericAttributes.TryGetValue<int>("Missing", out var missing) || missing != null);
            Assert.Equal(1.5, "1.5".To<double>());
            Assert.Equal(7, "7".To<int?>());
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
