using TaldeLix.Interfaces.Profiles.Dtos;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Profiles;

/// <summary>
/// Contract for a context that exposes a Profiles table set.
/// </summary>
public interface IAcProfileDbSetBase<TProfile> where TProfile : class, IAcProfileDtoBase
{
    DbSet<TProfile> Profiles { get; set; }
}
