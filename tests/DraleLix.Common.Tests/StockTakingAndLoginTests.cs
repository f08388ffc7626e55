/*
 * Checks stock-taking items and when a stock taking may close. Also checks LoggedInModel's login
 * flow, with its server calls replaced by delegates.
 */
using DraleLix.Common.Entities;
using DraleLix.Common.Models;
using Mango.Nop.Core.Dtos;
using Mango.Nop.Core.Models;
using Nop.Core.Domain.Customers;

namespace DraleLix.Common.Tests;

public class StockTakingAndLoginTests
{
    [Fact]
    public void Stock_taking_closes_when_every_required_valid_item_is_measured()
    {
        // 95 is measured against 80 on stock plus 10 in open orders. The difference shows as 0
        // until the item is marked measured, then as 95 − 80 − 10 = 5.
        var required = new StockTakingItem { OriginalStockQuantity = 80, InProcessOrdersQuantity = 10, MeasuredStockQuantity = 95 };
        var invalid = new StockTakingItem { OriginalStockQuantity = -5 };
        var empty = new StockTakingItem();
        // Only the first item is required. A negative original quantity makes an item invalid, and
        // the all-zero item is not required either.
        var stockTaking = new StockTaking { StockTakingItems = [required, invalid, empty] };

        Assert.True(invalid.IsInvalid);
        Assert.False(invalid.IsRequiredForMeasuring);
        Assert.False(empty.IsRequiredForMeasuring);
        Assert.Equal(0, required.QuantityDiff);
        Assert.False(stockTaking.IsReadyForClose());

        required.IsMeasured = true;
        Assert.Equal(5, required.QuantityDiff);
        Assert.True(stockTaking.IsReadyForClose());
        // A stock taking with no items is not ready to close.
        Assert.False(new StockTaking { StockTakingItems = [] }.IsReadyForClose());
    }

    [Theory]
    [InlineData("MeasuringRevisor", true, false)]
    [InlineData("Administrators", false, true)]
    public async Task Login_sets_the_user_and_its_roles(string role, bool isRevisor, bool isAdministrator)
    {
        var model = new LoggedInModel
        {
            LoginFunc = (email, password) => Task.FromResult(password == "secret"
                ? new MgLoginModelResponse(new CustomerDto(3) { Email = email }, null)
                : new MgLoginModelResponse((CustomerDto)null, "Wrong password")),
            GetRolesFunc = id => Task.FromResult(new List<CustomerRole> { new() { SystemName = id == 3 ? role : "" } }),
        };

        Assert.False(await model.LoginAsync("a@b.example", "wrong"));
        Assert.False(model.IsLoggedIn);

        Assert.True(await model.LoginAsync("a@b.example", "secret"));
        Assert.Equal((true, isRevisor, isAdministrator), (model.IsLoggedIn, model.IsRevisor, model.IsAdministrator));

        await model.LogOutAsync();
        Assert.False(model.IsLoggedIn || model.IsRevisor);
    }
}
