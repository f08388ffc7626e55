/*
 * Describes a timestamped, int-keyed stock count session with a start time, a closed flag and a
 * check for whether it can be closed.
 */
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;

namespace Mango.Nop.Core.Entities;

public interface IMgStockTaking : IEntityInt, ITimeStampInfo
{
    DateTime StartDateTime { get; set; }
    
    bool IsClosed { get; set; }

    bool IsReadyForClose();
}
