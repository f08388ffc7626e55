/*
 * Exposes a read-only, whole-number available quantity.
 */
namespace DraleLix.Common.Interfaces;

public interface IAvailableQuantity
{
    public int AvailableQuantity { get; }
}
