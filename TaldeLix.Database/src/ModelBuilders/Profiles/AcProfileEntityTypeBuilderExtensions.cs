/*
 * Configures a one-to-one, cascade-deleting link from an entity to its Address, with the
 * navigation required and loaded automatically unless autoInclude is false.
 */
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace TaldeLix.Database.ModelBuilders.Profiles;

public static class AcProfileEntityTypeBuilderExtensions
{
    public static void BuildEntityToAddressRelation<TAddressRelation, TAddress>(this EntityTypeBuilder<TAddressRelation> modelBuilder, bool autoInclude = true)
        where TAddressRelation : class, IAcAddressRelation<TAddress>
        where TAddress : class, IAcAddress
    {
        // WithOne() without an argument means the address has no navigation back to its owner.
        modelBuilder.HasOne(x => x.Address).WithOne()
            .OnDelete(DeleteBehavior.Cascade);

        modelBuilder.Navigation(e => e.Address).AutoInclude(autoInclude).IsRequired();
    }
}
