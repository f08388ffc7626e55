/*
 * Pallet record mapped to the fbPallet table for both the data-annotations and LinqToDB mappers,
 * holding a name, size, optional weight and created and modified timestamps.
 */
using System.ComponentModel.DataAnnotations.Schema;
using DraleLix.Common.Interfaces;
using LinqToDB.Mapping;
using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Entities;

[System.ComponentModel.DataAnnotations.Schema.Table("fbPallet")]
[LinqToDB.Mapping.Table("fbPallet")]
public class Pallet: MgEntityBase, IPallet
{
    public string? Name { get; set; }
    public string? Size { get; set; }
    /// <summary>
    /// Weight is a nullable double in code but a decimal column in the database.
    /// </summary>
    [LinqToDB.Mapping.Column(DataType = LinqToDB.DataType.Decimal, CanBeNull = true)] public double? Weight { get; set; }

    [SkipValuesOnUpdate] public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}
