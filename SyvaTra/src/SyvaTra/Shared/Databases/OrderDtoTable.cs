/*
 * Caches order rows fetched over SignalR, loading them on demand and, by default, only while the
 * collection is empty.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Utils.Extensions;
using DraleLix.Common.Dtos;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Databases;

public class OrderDtoTable(DraleLixSignalRClient draleLixSignalRClient) : AcObservableCollection<OrderDtoTableItem>
{
    public async Task<OrderDtoTable> LoadDataAsync(bool onlyIfEmpty = true)
    {
        if (onlyIfEmpty && Count > 0) return this;

        // Uses the same ProductDto-keyed semaphore as ProductDtoTable, so loads of both tables
        // contend for one lock.
        using (await ObjectLock.GetSemaphore<ProductDto>().UseWaitAsync(CancellationToken.None))
        {
            // Checked again under the lock, since another caller may have loaded the rows while
            // this one waited.
            if (onlyIfEmpty && Count > 0) return this;

            var freshData = await draleLixSignalRClient.GetAllOrderDtoTableItems() ?? [];
            Replace(freshData);
        }

        return this;
    }
}
