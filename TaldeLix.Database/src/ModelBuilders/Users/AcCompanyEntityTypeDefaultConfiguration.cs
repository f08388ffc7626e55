/*
 * Default model configuration for a company type: the profile relation is set up as a required,
 * cascade-deleting one-to-one with auto-include, and the UserToServiceProviders join entries are
 * loaded automatically too.
 */
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaldeLix.Database.ModelBuilders.Users;

public class AcCompanyEntityTypeDefaultConfiguration<TCompany, TProfile, TProfileAddress, TUserToCompany, TUser> : IAcEntityTypeConfiguration<TCompany>
    where TCompany : class, IAcCompany<TUser, TUserToCompany, TProfile>
    where TProfile : class, IAcProfile<TProfileAddress>
    where TProfileAddress : class, IAcAddress
    where TUserToCompany : class, IAcUserToCompanyBase
    where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TProfileAddress>
{
    public virtual void Configure(EntityTypeBuilder<TCompany> modelBuilder)
    {
        modelBuilder.BuildEntityToProfileRelation<TCompany, TProfile>();

        // Only the join entries are auto-included here; the many-to-many relation itself is
        // configured on the user side.
        modelBuilder.Navigation(e => e.UserToServiceProviders).AutoInclude();
    }
}
