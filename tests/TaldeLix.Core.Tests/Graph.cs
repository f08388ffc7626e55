/*
 * Test entities and a small cyclic object graph used to check that serialization keeps shared and
 * back references. Build makes two orders that point at one customer, whose Orders list points
 * back at them. AssertSameGraph checks that a result has the same values and, through Assert.Same,
 * the same object identities rather than separate copies.
 */
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Serializers.Toons;

namespace TaldeLix.Core.Tests;

[ToonDescription("A customer who places orders", Purpose = "Billing")]
public class Customer : IId<int>
{
    public int Id { get; set; }
    [ToonDescription("Display name", Constraints = "Max 50 characters")]
    public string Name { get; set; } = "";
    public List<Order> Orders { get; set; } = new();
}

public class Order : IId<int>
{
    public int Id { get; set; }
    public string Note { get; set; } = "";
    public decimal Total { get; set; }
    public Customer? Customer { get; set; }
}

/// <summary>
/// Two orders share one customer, whose Orders list points back at them.
/// </summary>
public static class Graph
{
    public static List<Order> Build()
    {
        var customer = new Customer { Id = 7, Name = "Kovács" };
        // The escaped quotes and the fractional decimal check that string escaping and decimal
        // precision survive a round trip.
        var first = new Order { Id = 1, Note = "first \"quoted\"", Total = 12.5m, Customer = customer };
        var second = new Order { Id = 2, Note = "second", Total = 3m, Customer = customer };
        customer.Orders.AddRange([first, second]);
        return [first, second];
    }

    public static void AssertSameGraph(List<Order>? orders)
    {
        Assert.NotNull(orders);
        Assert.Equal([1, 2], orders.Select(x => x.Id));
        Assert.Equal("first \"quoted\"", orders[0].Note);
        Assert.Equal(12.5m, orders[0].Total);
        // The name has a non-ASCII letter, so this also checks that text survives intact.
        Assert.Equal("Kovács", orders[0].Customer!.Name);
        // Fails if each order got its own copy of the customer instead of one shared instance.
        Assert.Same(orders[0].Customer, orders[1].Customer);
        Assert.Same(orders[0], orders[0].Customer!.Orders[0]);
        Assert.Same(orders[1], orders[0].Customer!.Orders[1]);
    }
}
