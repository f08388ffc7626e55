/*
 * Exposes a settable, whole-number incoming quantity.
 */
namespace DraleLix.Common.Interfaces;

public interface IIncomingQuantity
{
    public int IncomingQuantity { get; set; }
}
