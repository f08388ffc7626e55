/*
 * Exposes a single read-write tare value as a double.
 */
namespace DraleLix.Common.Interfaces;

public partial interface ITare
{
    double Tare { get; set; }
}
