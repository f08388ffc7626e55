using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Interfaces.Addresses.Dtos;

/// <summary>
/// The part of an address that transfer objects share with the entity: its Guid Id.
/// </summary>
public interface IAcAddressDtoBase : IEntityGuid { }
