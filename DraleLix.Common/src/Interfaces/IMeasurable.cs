/*
 * Settable flag marking whether an item can be measured.
 */
namespace DraleLix.Common.Interfaces;

public interface IMeasurable
{
    bool IsMeasurable { get; set; }
}
