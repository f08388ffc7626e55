/*
 * Specializes the shared grid base for ProductDto items, setting only its get-all message tag in
 * the constructor.
 */
using TaldeLix.Core.Interfaces;
using TaldeLix.Core.Loggers;
using DraleLix.Common;
using DraleLix.Common.Dtos;
using DraleLix.Common.SignalRs;
using SyvaTra.Shared.Components.Grids;
using SyvaTra.Shared.Services.SignalRs;

namespace SyvaTra.Shared.Components;

public class GridProductDto : DraleLixGridBase<ProductDto>
{
    public GridProductDto()
    {
        GetAllMessageTag = SignalRTags.GetProductDtos;
    }
}
