/*
 * Measuring progress states, with values spaced by ten, ordered from not started to audited.
 */
namespace DraleLix.Common.Enums;

public enum MeasuringStatus
{
    NotStarted = 0,
    Started = 10,
    Finnished = 20,
    Audited = 30,
}
