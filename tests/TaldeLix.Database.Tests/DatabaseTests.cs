/*
 * Integration tests against a real MariaDB database for the user data layer: transactions,
 * timestamps, users, companies, profiles, addresses, email messages, the database log writer and
 * the DAL pool. DbFixture rebuilds the schema once for the test class. Tests then share one
 * database and stay apart by using fresh Guids and unique email addresses instead of cleaning up.
 * Most checks read back through a new UserDal, so they see what was committed rather than entities
 * still tracked by the DAL that wrote them. Transaction runs a lambda and commits or rolls back on
 * its bool result; Session runs a query.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using TaldeLix.Core.Consts;
using TaldeLix.Core.Enums;
using TaldeLix.Core.Loggers;
using TaldeLix.Database.DataLayers;
using TaldeLix.Database.DbSets.Addresses;
using TaldeLix.Database.DbSets.Companies;
using TaldeLix.Database.DbSets.Messages;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Database.DbSets.Users;
using TaldeLix.Entities.Server.LogItems;

namespace TaldeLix.Database.Tests;

/// <summary>
/// Builds the schema anew once per run in the database that ConnectionStrings__DeveloperDbConnection names.
/// </summary>
public class DbFixture
{
    public DbFixture()
    {
        using var ctx = new UserDbContext();
        // Dropping and then creating the database gives a schema matching the current model, and
        // removes all earlier data.
        ctx.Database.EnsureDeleted();
        ctx.Database.EnsureCreated();
        using var log = new LogDbContext();
        // Both contexts use the same database, and EnsureCreated does nothing once the database
        // exists, so the log tables are created explicitly.
        log.GetService<IRelationalDatabaseCreator>().CreateTables();
    }
}

/// <summary>
/// The fixture parameter is unused; declaring it makes xUnit build the fixture before the tests
/// run.
/// </summary>
public class DatabaseTests(DbFixture _) : IClassFixture<DbFixture>
{
    private static User NewUser(UserDal dal, string name)
    {
        // The Guid keeps the email address unique across tests and runs that share the database.
        var user = new User($"{name}-{Guid.NewGuid():N}@test.local", "hash");
        Assert.True(dal.AddUser(user, name, new Address(Guid.NewGuid(), "street"), "First", "Last"));
        return user;
    }

    [Fact]
    public void Transaction_commits_on_true_and_rolls_back_on_false()
    {
        var dal = new UserDal();
        var kept = new Address(Guid.NewGuid(), "kept");
        var dropped = new Address(Guid.NewGuid(), "dropped");

        Assert.True(dal.Transaction(ctx => { ctx.Addresses.Add(kept); return true; }));
        // Even rows already sent with SaveChanges are undone, because the false result rolls back
        // the surrounding transaction.
        Assert.False(dal.Transaction(ctx => { ctx.Addresses.Add(dropped); ctx.SaveChanges(); return false; }));

        var check = new UserDal();
        Assert.Equal("kept", check.Session(ctx => ctx.GetAddressById(kept.Id)?.Text));
        Assert.Null(check.Session(ctx => ctx.GetAddressById(dropped.Id)));
    }

    [Fact]
    public void Created_and_Modified_are_set_on_add_and_only_Modified_on_update()
    {
        var dal = new UserDal();
        var user = NewUser(dal, "stamp");
        // On add, Created is set and Modified gets the same value.
        var created = user.Created;
        Assert.NotEqual(default, created);
        Assert.Equal(created, user.Modified);

        user.PhoneNumber = "123";
        Assert.NotNull(dal.UpdateUser(user));

        var stored = new UserDal().GetUserById(user.Id, false);
        Assert.Equal("123", stored.PhoneNumber);
        Assert.Equal(DateTimeKind.Utc, stored.Created.Kind);
        // Allows up to 1 ms difference between the in-memory and the stored Created value.
        Assert.Equal(created, stored.Created, TimeSpan.FromMilliseconds(1));
        // The update moved only Modified.
        Assert.True(stored.Modified > stored.Created);
    }

    [Fact]
    public async Task User_is_added_found_authenticated_and_removed_with_profile_and_address()
    {
        var dal = new UserDal();
        var user = NewUser(dal, "user");

        // The upper-cased address still finds the user, so the email lookup ignores case.
        var found = new UserDal().GetUserByEmail(user.EmailAddress.ToUpper(), false);
        Assert.Equal((user.Id, "First Last", "street"), (found.Id, found.FullName, found.Profile.Address.Text));
        // With true as its second argument, the same lookup returns null for this user.
        Assert.Null(dal.GetUserByEmail(user.EmailAddress, true));

        Assert.Equal(user.Id, dal.Session(ctx => ctx.AuthenticateUser(user.EmailAddress, "hash", false))?.Id);
        Assert.Null(dal.Session(ctx => ctx.AuthenticateUser(user.EmailAddress, "wrong", false)));

        // Removing the user also removes its profile and address, as the checks below show.
        Assert.True(await dal.RemoveUserAsync(user.Id));
        var check = new UserDal();
        Assert.Null(check.GetUserById(user.Id, false));
        Assert.Null(check.Session(ctx => ctx.GetProfileById(user.ProfileId)));
        Assert.Null(check.Session(ctx => ctx.GetAddressById(found.Profile.AddressId)));
    }

    [Fact]
    public void Refresh_token_and_email_validation_need_a_confirmed_user()
    {
        var dal = new UserDal();
        var user = NewUser(dal, "confirm");
        // For an unconfirmed user no refresh token is stored, and email validation reports
        // UnknownEmail.
        Assert.Null(dal.UpdateJwtRefreshToken(user.EmailAddress, "token"));
        Assert.Equal(AcErrorCode.UnknownEmail, dal.GetUserForEmailValidation(user.EmailAddress, (_, code) => code));

        // Once confirmed, the same two calls succeed.
        user.EmailConfirmed = true;
        dal.UpdateUser(user);
        Assert.Equal("token", new UserDal().UpdateJwtRefreshToken(user.EmailAddress, "token")?.RefreshToken);
        User? validated = null;
        dal.GetUserForEmailValidation(user.EmailAddress, (u, code) => { validated = u; return code; });
        Assert.Equal(user.Id, validated?.Id);
    }

    [Fact]
    public void Companies_are_added_for_one_owner_updated_and_removed()
    {
        var dal = new UserDal();
        var owner = NewUser(dal, "owner");
        var first = new Company("First", owner.Id);
        var second = new Company("Second", owner.Id);
        Assert.True(dal.Transaction(ctx => ctx.AddCompany<Company, Profile, Address>(first)));
        Assert.True(dal.Transaction(ctx => ctx.AddCompany<Company, Profile, Address>(second)));
        // Both companies show up in the owner's ServiceProviders.
        Assert.Equal(2, new UserDal().GetUserById(owner.Id, false).ServiceProviders.Count);

        first.Name = "Renamed";
        Assert.True(dal.Transaction(ctx => ctx.UpdateCompany<Company, Profile, Address, UserToCompany>(first)));
        Assert.Equal("Renamed", new UserDal().Session(ctx => ctx.GetCompanyById(first.Id)?.Name));

        Assert.True(dal.Transaction(ctx => ctx.RemoveCompany<Company, Profile, Address, UserToCompany>(first.Id)));
        var check = new UserDal();
        Assert.Equal(second.Id, check.Session(ctx => ctx.GetCompaniesByOwnerId(owner.Id)).Single().Id);
        Assert.Null(check.Session(ctx => ctx.GetProfileById(first.ProfileId)));

        // An update whose ProfileId matches no stored profile fails, and the transaction returns
        // false.
        second.ProfileId = Guid.NewGuid();
        Assert.False(dal.Transaction(ctx => ctx.UpdateCompany<Company, Profile, Address, UserToCompany>(second)));
    }

    [Fact]
    public void Profiles_and_addresses_are_added_updated_and_removed()
    {
        var dal = new UserDal();
        var profile = new Profile(Guid.NewGuid(), "profile");
        profile.SetAddress(new Address(Guid.NewGuid(), "old"));
        Assert.True(dal.Transaction(ctx => ctx.AddProfile(profile)));

        profile.LastName = "Last";
        profile.Address.Text = "new";
        Assert.True(dal.Transaction(ctx => ctx.UpdateProfile(profile) && ctx.UpdateAddress(profile.Address)));
        var stored = new UserDal().Session(ctx => ctx.GetProfileById(profile.Id));
        Assert.Equal(("Last", "new"), (stored.LastName, stored.Address.Text));

        Assert.True(dal.Transaction(ctx => ctx.RemoveProfile<Profile, Address>(profile.Id)));
        // RemoveProfile already removed the address, so removing it again returns false.
        Assert.False(dal.Transaction(ctx => ctx.RemoveAddress(profile.AddressId)));
        var check = new UserDal();
        Assert.Null(check.Session(ctx => ctx.GetProfileById(profile.Id)));
        Assert.Null(check.Session(ctx => ctx.GetAddressById(profile.AddressId)));
    }

    [Fact]
    public void Email_messages_are_added_found_by_sender_and_recipient_and_removed()
    {
        var dal = new UserDal();
        var (sender, recipient) = (Guid.NewGuid(), Guid.NewGuid());
        var message = new EmailMessage { Id = Guid.NewGuid(), ContextId = Guid.NewGuid(), SenderId = sender, EmailAddress = "from@test.local" };
        message.Recipients.Add(new EmailRecipient { RecipientId = recipient });
        Assert.True(dal.Transaction(ctx => ctx.AddEmailMessage(message)));

        var check = new UserDal();
        Assert.Equal(message.Id, check.Session(ctx => ctx.GetEmailMessagesBySenderId(sender).Single().Id));
        Assert.Equal(message.Id, check.Session(ctx => ctx.GetEmailMessagesByRecipientId<EmailMessage, EmailRecipient>(recipient).Single().Id));
        // Searching by the sender's id as a recipient finds nothing, so sender and recipient
        // lookups stay separate.
        Assert.Empty(check.Session(ctx => ctx.GetEmailMessagesByRecipientId<EmailMessage, EmailRecipient>(sender).ToList()));

        Assert.True(check.Transaction(ctx => ctx.RemoveEmailMessage(message.Id)));
        Assert.Null(new UserDal().Session(ctx => ctx.GetEmailMessageById(message.Id)));
    }

    [Fact]
    public void Log_writer_stores_items_at_and_above_its_level()
    {
        var category = Guid.NewGuid().ToString();
        // A fresh category lets the query below pick out only this test's rows.
        var writer = new AcDbLogItemWriter<LogDbContext, AcLogItem>(AppType.Server, LogLevel.Warning, category);
        writer.Info("info");
        writer.Warning("warning");
        writer.Error("error", new InvalidOperationException("boom"));

        using var ctx = new LogDbContext();
        var items = ctx.LogItems.Where(x => x.CategoryName == category).OrderBy(x => x.Id).ToList();
        // The Info item is not stored.
        Assert.Equal(["warning", "error"], items.Select(x => x.Text));
        // The exception is stored as text that contains its message.
        Assert.Contains("boom", items[1].Exception);
    }

    [Fact]
    public void PooledDal_keeps_one_dal_per_id_until_removed()
    {
        var id = Guid.NewGuid();
        var dal = PooledDal.GetDalById<UserDal>(id);
        // The same id returns the cached DAL, while Guid.Empty is never cached and gives a new DAL
        // on each call.
        Assert.Same(dal, PooledDal.GetDalById<UserDal>(id));
        Assert.NotSame(PooledDal.GetDalById<UserDal>(Guid.Empty), PooledDal.GetDalById<UserDal>(Guid.Empty));

        // Remove succeeds only the first time; after it, the id yields a new DAL.
        Assert.True(PooledDal.Remove(id));
        Assert.False(PooledDal.Remove(id));
        Assert.NotSame(dal, PooledDal.GetDalById<UserDal>(id));
    }
}
