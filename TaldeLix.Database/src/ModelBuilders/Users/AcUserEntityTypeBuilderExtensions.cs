/*
 * Model-building helpers for users and companies: one links an entity to its profile, the other
 * links users and companies many-to-many. Both accept autoInclude, which defaults to true and
 * controls whether the navigations load with every query.
 */
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Profiles.Dtos;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaldeLix.Database.ModelBuilders.Users;

public static class AcUserEntityTypeBuilderExtensions
{
    public static void BuildEntityToProfileRelation<TProfileRelation, TProfile>(this EntityTypeBuilder<TProfileRelation> modelBuilder, bool autoInclude = true)
        where TProfileRelation : class, IAcProfileRelation<TProfile>
        where TProfile : class, IAcProfileDtoBase
    {
        // The profile has no navigation back to its owner, and deletes cascade along the relation.
        modelBuilder.HasOne(x => x.Profile).WithOne()
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Navigation(e => e.Profile).AutoInclude(autoInclude).IsRequired();
    }

    public static void BuildEntityToServiceProviderRelation<TCompanyRelation, TCompany, TUserToServiceProvider, TProfile>(this EntityTypeBuilder<TCompanyRelation> modelBuilder, bool autoInclude = true)
        where TCompanyRelation : class, IAcUserBase, IAcCompanyRelation<TCompany, TUserToServiceProvider>
        where TCompany : class, IAcCompany<TCompanyRelation, TUserToServiceProvider, TProfile>
        where TUserToServiceProvider : class, IAcUserToCompanyBase
        where TProfile : class, IAcProfileDtoBase
    {
        // UsingEntity with TUserToServiceProvider makes the join type an entity of its own, so its
        // rows can be read through UserToServiceProviders as well as through the skip navigations.
        modelBuilder.HasMany(e => e.ServiceProviders).WithMany(e => e.Users).UsingEntity<TUserToServiceProvider>();

        modelBuilder.Navigation(e => e.ServiceProviders).AutoInclude(autoInclude);
        modelBuilder.Navigation(e => e.UserToServiceProviders).AutoInclude(autoInclude);
    }
}
