/*
 * Exposes a settable gross weight as a double.
 */
namespace DraleLix.Common.Interfaces;

public interface IMeasuringGrossWeight
{
    double GrossWeight { get; set; }
}
