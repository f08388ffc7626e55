/*
 * Concrete entity, context and data-layer types that close the library's generic user, company,
 * profile, address and email types for the database tests. Entities use Guid keys set by the
 * caller. UserDbContext and LogDbContext both configure themselves through UseTestDatabase, so
 * tests can create them with new and without DI. UserDal binds the context and entity types into
 * the single data-access entry point the tests use.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using TaldeLix.Core.Consts;
using TaldeLix.Database.DataLayers.Users;
using TaldeLix.Database.DbContexts.Loggers;
using TaldeLix.Database.DbContexts.Users;
using TaldeLix.Database.DbSets.Companies;
using TaldeLix.Entities.Server.LogItems;
using TaldeLix.Entities.Users;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Messages;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.TimeStampInfo;

namespace TaldeLix.Database.Tests;

// The caller's side of the library: concrete entities, contexts and DAL, as the README example has them.
public class User : AcUser<Profile, Company, UserToCompany, Address>
{
    public User() { }
    public User(string email, string password) : base(email, password) { }
}
public class UserToCompany : AcUserToCompany<User, Company> { }
public class UserToken : AcUserTokenBase { }

public class Address : IAcAddress
{
    public Address() { }
    public Address(Guid id, string text) { Id = id; Text = text; }
    /// <summary>
    /// The database does not generate the key, so Id must be set before saving, as the constructors
    /// do.
    /// </summary>
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; }
    public string? Text { get; set; }
}

public class Profile : IAcProfile<Address>, ITimeStampInfo
{
    public Profile() { }
    public Profile(Guid id, string name) { Id = id; Name = name; }
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; }
    public string Name { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    /// <summary>
    /// With no names set this yields a single space; with "First" and "Last" it gives "First Last".
    /// </summary>
    public string? FullName => $"{FirstName} {LastName}";
    public Guid AddressId { get; set; }
    public virtual Address Address { get; set; }
    /// <summary>
    /// Sets the navigation and the foreign key together so they agree before saving.
    /// </summary>
    public void SetAddress(Address address) { Address = address; AddressId = address.Id; }
    public DateTime Created { get; set; }
    public DateTime Modified { get; set; }
}

public class Company : IAcCompany<Profile, Address>, IAcCompany<User, UserToCompany, Profile>
{
    public Company() { }
    /// <summary>
    /// Only a new id for the profile is generated here; no Profile object is attached.
    /// </summary>
    public Company(string name, Guid? ownerId) { Id = Guid.NewGuid(); ProfileId = Guid.NewGuid(); Name = name; OwnerId = ownerId; }
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; }
    public string Name { get; set; }
    public Guid? OwnerId { get; set; }
    public Guid ProfileId { get; set; }
    public virtual Profile Profile { get; set; }
    public virtual List<User> Users { get; set; } = new();
    public virtual List<UserToCompany> UserToServiceProviders { get; set; } = new();
    public void SetProfile(Profile profile) { Profile = profile; ProfileId = profile.Id; }
    /// <summary>
    /// The link row takes this company's current Id, so Id must be set before users are added.
    /// </summary>
    public void AddUser(Guid userId, int permissions) => UserToServiceProviders.Add(new UserToCompany { Id = Guid.NewGuid(), UserId = userId, ServiceProviderId = Id, Permissions = permissions });
    public bool HasUser(Guid userId) => UserToServiceProviders.Any(x => x.UserId == userId);
}

public class EmailMessage : IAcEmailMessageBase, IAcEmailRecipientsRelation<EmailRecipient>
{
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; }
    public Guid ContextId { get; set; }
    public Guid SenderId { get; set; }
    public string EmailAddress { get; set; }
    public virtual List<EmailRecipient> Recipients { get; set; } = new();
}
public class EmailRecipient : IAcEmailRecipientBase
{
    /// <summary>
    /// Each recipient gets its own Guid by default, so callers need not set it.
    /// </summary>
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)] public Guid Id { get; set; } = Guid.NewGuid();
    public Guid EmailMessageId { get; set; }
    public Guid RecipientId { get; set; }
}

public class UserDbContext : AcUserDbContextBase<User, Profile, UserToken, Company, UserToCompany, Address, EmailMessage>,
    IAcCompanyDbSetBase<Company, Profile, Address, UserToCompany>
{
    public DbSet<UserToCompany> UserToCompanies { get; set; } = null!;

    /// <summary>
    /// Tells the compiler this constructor satisfies the base type's required members, so the
    /// context can be created with new.
    /// </summary>
    [SetsRequiredMembers] public UserDbContext() { }

    /// <summary>
    /// Lazy-loading proxies load the virtual navigation properties on first access, so tests can
    /// read a user's profile and address without explicit includes.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseTestDatabase().UseLazyLoadingProxies();
}

public class UserDal : AcUserDalBase<UserDbContext, User, Profile, UserToken, Company, UserToCompany, Address, EmailMessage> { }

public class LogDbContext : AcLoggerDbContextBase<AcLogItem>
{
    /// <summary>
    /// Same database as UserDbContext, without lazy loading.
    /// </summary>
    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder) => optionsBuilder.UseTestDatabase();
}

public static class TestDatabase
{
    /// <summary>
    /// A missing connection string throws with instructions; giving the server version explicitly
    /// saves UseMySql from connecting just to detect it.
    /// </summary>
    public static DbContextOptionsBuilder UseTestDatabase(this DbContextOptionsBuilder optionsBuilder)
        => optionsBuilder.UseMySql(AcEnv.AppConfiguration.GetConnectionString("DeveloperDbConnection")
                ?? throw new InvalidOperationException("ConnectionStrings__DeveloperDbConnection is not set: run the tests with `bash .ci/test`, or export it (see README)."),
            new MariaDbServerVersion(new Version(10, 11)));
}
