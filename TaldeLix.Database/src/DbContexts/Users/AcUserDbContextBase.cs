/*
 * Base context for user-related data. It exposes sets for users, tokens, addresses, profiles,
 * email messages and companies over entity types the caller chooses. It also turns on lazy-loading
 * proxies and applies default configurations to the user and profile entities after the base model
 * setup has run.
 */
using TaldeLix.Database.DbSets.Addresses;
using TaldeLix.Database.DbSets.Companies;
using TaldeLix.Database.DbSets.Messages;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Database.DbSets.Users;
using TaldeLix.Database.ModelBuilders.Profiles;
using TaldeLix.Database.ModelBuilders.Users;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Messages;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbContexts.Users;

public abstract class AcUserDbContextBase<TUser, TProfile, TUserToken, TCompany, TUserToCompany, TAddress, TEmailMessage> : AcDbContextBase, IAcUserDbContextBase<TUser, TProfile, TUserToken, TCompany, TUserToCompany, TAddress, TEmailMessage>
                where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TAddress>
                where TProfile : class, IAcProfile<TAddress>
                where TUserToken : class, IAcUserTokenBase
                where TCompany : class, IAcCompany<TUser, TUserToCompany, TProfile>
                where TUserToCompany : class, IAcUserToCompanyBase
                where TAddress : class, IAcAddress
                where TEmailMessage : class, IAcEmailMessageBase
{
    /// <summary>
    /// The required modifier makes any code that news up a derived context set Users and UserTokens
    /// in an object initializer. Creation through Activator.CreateInstance, as AcDalBase does, is
    /// not held to that check.
    /// </summary>
    public required DbSet<TUser> Users { get; set; }
    public required DbSet<TUserToken> UserTokens { get; set; }
    public DbSet<TAddress> Addresses { get; set; } = null!;
    public DbSet<TProfile> Profiles { get; set; } = null!;
    public DbSet<TEmailMessage> EmailMessages { get; set; } = null!;
    public DbSet<TCompany> Companies { get; set; } = null!;

    /// <summary>
    /// If the name reads back blank, AcDalBase replaces it with the context's type name.
    /// </summary>
    protected AcUserDbContextBase() : this(string.Empty) { }

    protected AcUserDbContextBase(string name) : base(name) { }

    protected AcUserDbContextBase(DbContextOptions<DbContext> options, string name) : base(options, name) { }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        base.OnConfiguring(optionsBuilder);

        // Lazy-loading proxies load related data only through navigation properties that are
        // declared virtual.
        optionsBuilder.UseLazyLoadingProxies(); //Proxy-t használunk, amihez telepítenünk kell a Microsoft.EntityFrameworkCore.Proxies nuget csomagot
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        // Only TUser and TProfile get an explicit configuration here. base.OnModelCreating runs
        // first, so these settings are applied on top of whatever it set.
        new AcUserEntityTypeDefaultConfiguration<TUser, TProfile, TCompany, TUserToCompany, TAddress>().Configure(modelBuilder.Entity<TUser>());
        new AcProfileEntityTypeDefaultConfiguration<TProfile, TAddress>().Configure(modelBuilder.Entity<TProfile>());
    }
}
