/*
 * Default model configuration for a profile type: it only sets up the required address relation,
 * with auto-include on. Configure is virtual so a subclass can add to or replace it.
 */
using TaldeLix.Database.DbContexts;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaldeLix.Database.ModelBuilders.Profiles;

public class AcProfileEntityTypeDefaultConfiguration<TProfile, TProfileAddress> : IAcEntityTypeConfiguration<TProfile>
        where TProfile : class, IAcProfile<TProfileAddress>
        where TProfileAddress : class, IAcAddress
{
    public virtual void Configure(EntityTypeBuilder<TProfile> modelBuilder) => modelBuilder.BuildEntityToAddressRelation<TProfile, TProfileAddress>();
}
