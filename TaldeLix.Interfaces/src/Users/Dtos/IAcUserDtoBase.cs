using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Interfaces.Users.Dtos;

/// <summary>
/// The part of a user that transfer objects share with the entity: its Guid Id.
/// </summary>
public interface IAcUserDtoBase : IEntityGuid { }
