/*
 * Caches product rows fetched over SignalR, loading them on demand and, by default, only while the
 * collection is empty.
 */
using TaldeLix.Core.Helpers;
using TaldeLix.Utils.Extensions;
using DraleLix.Common.Dtos;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Databases;

public class ProductDtoTable(DraleLixSignalRClient draleLixSignalRClient) : AcObservableCollection<ProductDtoTableItem>
{
    public async Task<ProductDtoTable> LoadDataAsync(bool onlyIfEmpty = true)
    {
        if (onlyIfEmpty && Count > 0) return this;

        // Uses the same ProductDto-keyed semaphore as OrderDtoTable, so loads of both tables
        // contend for one lock.
        using (await ObjectLock.GetSemaphore<ProductDto>().UseWaitAsync(CancellationToken.None))
        {
            // Checked again under the lock: a caller that waited may find the rows already loaded.
            if (onlyIfEmpty && Count > 0) return this;

            var freshData = await draleLixSignalRClient.GetProductDtoTableItems() ?? [];
            Replace(freshData);
        }

        return this;
    }
}
