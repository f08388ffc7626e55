using TaldeLix.Interfaces.Entities;

namespace TaldeLix.Interfaces.Profiles.Dtos;

/// <summary>
/// The part of a profile that transfer objects share with the entity: Id and names.
/// </summary>
public interface IAcProfileDtoBase : IEntityGuid
{
    string Name { get; set; }
    string? FirstName { get; set; }
    string? LastName { get; set; }

    /// <summary>
    /// Computed from the names; read only.
    /// </summary>
    string? FullName { get; }
}
