/*
 * Registers the product, shipping and order tables, each built on the one injected SignalR client,
 * and exposes typed lookups of the product and order tables by row type.
 */
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Databases;

public class DatabaseClient : DatabaseClientBase
{
    private readonly DraleLixSignalRClient _draleLixSignalRClient;

    public DatabaseClient(DraleLixSignalRClient draleLixSignalRClient)
    {
        _draleLixSignalRClient = draleLixSignalRClient;

        AddTable(new ProductDtoTable(_draleLixSignalRClient));
        AddTable(new ShippingItemTable(_draleLixSignalRClient));
        AddTable(new OrderDtoTable(_draleLixSignalRClient));
    }

    /// <summary>
    /// Because the lookup result is cast with `as`, this yields null whenever the table found for
    /// that row type is not a ProductDtoTable.
    /// </summary>
    public ProductDtoTable? ProductDtoTable => GetRows<ProductDtoTableItem>() as ProductDtoTable;
    public OrderDtoTable? OrderDtoTable => GetRows<OrderDtoTableItem>() as OrderDtoTable;
}
