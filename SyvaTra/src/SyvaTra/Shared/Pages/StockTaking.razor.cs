using DevExpress.Blazor;
using SyvaTra.Shared.Components.Grids.Products;
using SyvaTra.Shared.Components.Grids.StockTakingItems;
using SyvaTra.Shared.Components.StockTakings;
using Microsoft.AspNetCore.Components;

namespace SyvaTra.Shared.Pages;

public partial class StockTaking : ComponentBase;
