using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;
using Mango.Nop.Core.Extensions;
using DraleLix.Common.Interfaces;
using System.ComponentModel.DataAnnotations.Schema;

namespace DraleLix.Common.Entities;

[LinqToDB.Mapping.Table(Name = DraleLixConstClient.FilesDbTableName)]
[System.ComponentModel.DataAnnotations.Schema.Table(DraleLixConstClient.FilesDbTableName)]
public class Files : MgEntityBase, IFiles
{
    public string FileName { get; set; }                   //Output file name (example: DayCommercePricelist2024_12_09_14H14m29s.zip -> {ExportTypeName}{NowStr}
    public string FileSubPath { get; set; }                //"Price list/Booking/2024/"
    public string FileExtension { get; set; }              // zip/json/csv
    public string? RawText { get; set; }                   // raw zip binary text, or from export
    public string? FileHash { get; set; }                  // export hash
    public bool IsCompressed { get; set; }                 // binary file is compressed or not

    /// <summary>
    /// Set on insert and never overwritten by updates.
    /// </summary>
    [SkipValuesOnUpdate]
    public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
