/*
 * Declares the log item entity stored in the LogItem table. It adds a database-generated integer
 * Id and a LogHeaderId to the client log item, each tagged with the array index the formatter
 * uses.
 */
using System.ComponentModel.DataAnnotations.Schema;
using TaldeLix.Core.Loggers;
using TaldeLix.Core.Enums;
using TaldeLix.Interfaces.Entities;
using TaldeLix.Entities.LogItems;
using MessagePack;

namespace TaldeLix.Entities.Server.LogItems;

public interface IAcLogItem : IAcLogItemClient, IEntityInt
{
    int LogHeaderId { get; set; }

}

[MessagePackObject]
[Table("LogItem")]
public class AcLogItem : AcLogItemClient, IAcLogItem
{
    [System.ComponentModel.DataAnnotations.Key][DatabaseGenerated(DatabaseGeneratedOption.Identity)]
    [Key(55)] public int Id { get; set; }

    [Key(60)] public int LogHeaderId { get; set; }
}
