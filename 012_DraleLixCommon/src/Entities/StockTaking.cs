using TaldeLix.Interfaces.EntityComment;
using DraleLix.Common.Enums;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

[LinqToDB.Mapping.Table(Name = DraleLixConstClient.StockTakingDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.StockTakingDbTableName)]
public class StockTaking : MgEntityBase, IStockTaking
{
    public StockTakingStatus StockTakingStatus { get; set; }
    /// <summary>
    /// Null until a revisor has checked the stock-taking.
    /// </summary>
    public int? RevisorId { get; set; }
    public DateTime? RevisedDateUtc { get; set; }
    public string? Comment { get; set; }
}
