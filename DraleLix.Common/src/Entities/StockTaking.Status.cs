using DraleLix.Common.Enums;

namespace DraleLix.Common.Entities;

/// <summary>
/// Status, revision and comment of a stock taking; StockTaking.cs holds the rest of the class.
/// </summary>
public partial class StockTaking
{
    public StockTakingStatus StockTakingStatus { get; set; }
    /// <summary>
    /// Null until a revisor has checked the stock-taking.
    /// </summary>
    public int? RevisorId { get; set; }
    public DateTime? RevisedDateUtc { get; set; }
    public string? Comment { get; set; }
}
