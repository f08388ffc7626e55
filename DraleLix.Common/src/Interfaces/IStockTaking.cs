using Mango.Nop.Core.Entities;

namespace DraleLix.Common.Interfaces;

/// <summary>
/// A stock taking of this project.
/// </summary>
public interface IStockTaking : IMgStockTaking
{
}
