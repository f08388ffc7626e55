/*
 * Exposes user-to-company link rows as a DbSet; the four-parameter company set interface inherits
 * it alongside profiles.
 */
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Users;

public interface IAcUserToCompanyDbSetBase<TUserToCompany> where TUserToCompany : class, IAcUserToCompanyBase
{
    DbSet<TUserToCompany> UserToCompanies { get; set; }
}
