/*
 * Settable flag marking whether measuring has been done.
 */
namespace DraleLix.Common.Interfaces;

public interface IMeasured
{
    bool IsMeasured { get; set; }
}
