/*
 * Combines the DbSet contracts for users, user tokens, addresses, profiles, companies and email
 * messages into one interface that AcUserDbContextBase implements, and it adds no members of its
 * own. Its type constraints repeat those of the class, so any set of type arguments that is valid
 * for the interface is also valid for the context.
 */
using TaldeLix.Database.DbSets.Addresses;
using TaldeLix.Database.DbSets.Companies;
using TaldeLix.Database.DbSets.Messages;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Database.DbSets.Users;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Messages;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.ServiceProviders;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Database.DbContexts.Users;

public interface IAcUserDbContextBase<TUser, TProfile, TUserToken, TCompany, TUserToCompany, TAddress, TEmailMessage>
    : IAcUserDbSetBase<TUser, TProfile, TCompany, TUserToCompany, TAddress>, IAcUserTokenDbSet<TUserToken>,
        IAcAddressDbSetBase<TAddress>, IAcProfileDbSetBase<TProfile, TAddress>, IAcCompanyDbSetBase<TCompany>, IAcEmailMessageDbSet<TEmailMessage>
            where TUser : class, IAcUser<TProfile, TCompany, TUserToCompany, TAddress>
            where TProfile : class, IAcProfile<TAddress>
            where TUserToken : class, IAcUserTokenBase
            where TCompany : class, IAcCompany<TUser, TUserToCompany, TProfile>
            where TUserToCompany : class, IAcUserToCompanyBase
            where TAddress : class, IAcAddress
            where TEmailMessage : class, IAcEmailMessageBase
{

}
