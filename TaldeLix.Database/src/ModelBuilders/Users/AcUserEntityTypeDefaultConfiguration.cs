/*
 * Default model configuration for a user type: it applies the profile relation and the
 * many-to-many user–company relation, both with auto-include on.
 */
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaldeLix.Database.ModelBuilders.Users;

public class AcUserEntityTypeDefaultConfiguration<TUser, TProfile, TCompany, TUserToCompany, TProfileAddress> : IAcEntityTypeConfiguration<TUser>
    where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TProfileAddress>
    where TProfile : class, IAcProfile<TProfileAddress>
    where TProfileAddress : class, IAcAddress
    where TCompany : class, IAcCompany<TUser, TUserToCompany, TProfile>
    where TUserToCompany : class, IAcUserToCompanyBase
{
    public virtual void Configure(EntityTypeBuilder<TUser> modelBuilder)
    {
        modelBuilder.BuildEntityToProfileRelation<TUser, TProfile>();
        // The type arguments follow the helper's order, which differs from this class's: company,
        // then the join type, then profile. TUserToCompany therefore fills the
        // TUserToServiceProvider slot.
        modelBuilder.BuildEntityToServiceProviderRelation<TUser, TCompany, TUserToCompany, TProfile>();
    }
}
