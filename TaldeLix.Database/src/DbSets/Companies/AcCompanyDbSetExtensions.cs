/*
 * Extension methods that create, update, remove and query companies through IAcCompanyDbSetBase
 * contexts, keeping each company's profile, address and user links consistent with it. AddCompany
 * builds a missing profile and address by reflection before adding the company. UpdateCompany
 * checks that the profile and address ids agree, and adds an owner link row when none exists.
 * Removal deletes the profile and the link rows along with the company, and all writes only stage
 * tracker changes for a later SaveChanges.
 */
using System;
using System.Collections.Generic;
using TaldeLix.Interfaces.ServiceProviders;

using Microsoft.EntityFrameworkCore;
using System.Linq;
using TaldeLix.Core.Extensions;
using TaldeLix.Database.DbSets.Profiles;
using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Profiles;
using TaldeLix.Interfaces.Users;

namespace TaldeLix.Database.DbSets.Companies;

public static class AcCompanyDbSetExtensions
{
    #region Create
    public static bool AddCompany<TCompany, TProfile, TAddress>(this IAcCompanyDbSetBase<TCompany> ctx, TCompany company)
        where TCompany : class, IAcCompany<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddress
    {
        // Activator needs TProfile to have a public constructor matching (ProfileId, Name),
        // otherwise it throws at run time.
        if (company.Profile == null) company.SetProfile(Activator.CreateInstance(typeof(TProfile), company.ProfileId, company.Name) as TProfile);
        // The address is filled in the same way from (AddressId, Name) after the profile exists,
        // so a company added with neither still gets both; a profile without an AddressId yet gets
        // a new one.
        if (company.Profile.Address == null) company.Profile.SetAddress(Activator.CreateInstance(typeof(TAddress), company.Profile.AddressId.IsNullOrEmpty() ? Guid.NewGuid() : company.Profile.AddressId, company.Name) as TAddress);
        // A set OwnerId makes the owner a user of the new company, with permission value 1.
        if (!company.OwnerId.IsNullOrEmpty()) company.AddUser(company.OwnerId!.Value, 1);

        return ctx.Companies.Add(company).State == EntityState.Added;
    }
    #endregion

    #region Update
    public static bool UpdateCompany<TCompany, TProfile, TAddress, TUserToCompany>(this IAcCompanyDbSetBase<TCompany, TProfile, TAddress, TUserToCompany> ctx, TCompany company)
        where TCompany : class, IAcCompany<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddress
        where TUserToCompany : class, IAcUserToCompanyBase
    {
        var profile = company.Profile;
        // Profile and Profile.Address must be loaded. The update is refused unless ProfileId is
        // set and equals the profile's Id, the profile has an AddressId, and the loaded address
        // carries that same id.
        if (!(!company.ProfileId.IsNullOrEmpty() && profile.Id == company.ProfileId && !profile.AddressId.IsNullOrEmpty()) || profile.Address.Id != profile.AddressId) 
            return false;

        var owner = company.OwnerId;
        if (!owner.IsNullOrEmpty() && !company.HasUser(owner!.Value))
        {
            // HasUser checks the in-memory company, while this query checks the stored link rows,
            // so an owner already linked in the database gets no duplicate.
            if (!ctx.UserToCompanies.Any(x => x.UserId == company.OwnerId! && x.ServiceProviderId == company.Id))
            {
                var userToCompany = Activator.CreateInstance(typeof(TUserToCompany)) as TUserToCompany;
                userToCompany!.Id = Guid.NewGuid();
                userToCompany.ServiceProviderId = company.Id;
                userToCompany.UserId = owner!.Value;
                userToCompany.Permissions = 1;
                ctx.UserToCompanies.Add(userToCompany);
            }
        }


        // The link row is staged on the same context before the company update, so one SaveChanges
        // writes both.
        return ctx.Companies.Update(company).State == EntityState.Modified;
    }
    #endregion

    #region Remove

    private static bool RemoveCompany<TCompany, TProfile, TAddress, TUserToCompany>(this IAcCompanyDbSetBase<TCompany, TProfile, TAddress, TUserToCompany> ctx, TCompany company)
        where TCompany : class, IAcCompany<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddress
        where TUserToCompany : class, IAcUserToCompanyBase
    {
        // The profile, then every link row for this company, then the company itself are marked
        // for deletion. The result reflects only the company entry.
        ctx.RemoveProfile(company.ProfileId);
        ctx.UserToCompanies.RemoveRange(ctx.UserToCompanies.Where(x => x.ServiceProviderId == company.Id));
        return ctx.Companies.Remove(company).State == EntityState.Deleted;
    }

    public static bool RemoveCompany<TCompany, TProfile, TAddress, TUserToCompany>(this IAcCompanyDbSetBase<TCompany, TProfile, TAddress, TUserToCompany> ctx, Guid companyId)
        where TCompany : class, IAcCompany<TProfile, TAddress>
        where TProfile : class, IAcProfile<TAddress>
        where TAddress : class, IAcAddress
        where TUserToCompany : class, IAcUserToCompanyBase
    {
        var company = GetCompanyById(ctx, companyId);
        // A missing company counts as success, unlike address removal by id, which returns false.
        if (company == null) return true;

        return ctx.RemoveCompany(company);
    }
    #endregion

    #region Get
    public static TCompany? GetCompanyById<TCompany>(this IAcCompanyDbSetBase<TCompany> ctx, Guid companyId) where TCompany : class, IAcCompanyBase
    {
        return ctx.Companies.FirstOrDefault(x => x.Id == companyId);
    }

    public static IQueryable<TCompany> GetCompanies<TCompany>(this IAcCompanyDbSetBase<TCompany> ctx) where TCompany : class, IAcCompanyBase
    {
        return ctx.Companies;
    }

    public static List<TCompany> GetCompaniesByOwnerId<TCompany>(this IAcCompanyDbSetBase<TCompany> ctx, Guid ownerId) where TCompany : class, IAcCompanyBase
    {
        // Runs the query at once and returns a list, while the other getters return a deferred
        // query or a single match.
        return ctx.Companies.Where(x => x.OwnerId == ownerId).ToList();
    }
    #endregion
}
