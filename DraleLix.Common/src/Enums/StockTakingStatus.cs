namespace DraleLix.Common.Enums;

/// <summary>
/// Status of a stock taking; the code names no value yet (IsClosed tells whether it is closed).
/// </summary>
public enum StockTakingStatus
{
}
