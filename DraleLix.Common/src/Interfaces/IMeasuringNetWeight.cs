/*
 * Exposes a settable net weight as a double.
 */
namespace DraleLix.Common.Interfaces;

public interface IMeasuringNetWeight
{
    double NetWeight { get; set; }
}
