/*
 * File record: name, sub-path and extension locate the file. It adds optional raw text and a hash,
 * a compression flag, an Id and timestamps.
 */
using TaldeLix.Interfaces.Entities;
using TaldeLix.Interfaces.TimeStampInfo;

namespace DraleLix.Common.Interfaces;

public interface IFiles : IEntityInt, ITimeStampInfo
{
    string FileName { get; set; } //      FileName
    string FileSubPath { get; set; } //      FileSubPath
    string FileExtension { get; set; } //      FileExtension
    string? RawText { get; set; } //      RawText
    string? FileHash { get; set; } //      FileHash
    bool IsCompressed { get; set; } //      IsCompressed
}
