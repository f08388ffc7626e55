using TaldeLix.Interfaces.ServiceProviders;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Companies;

/// <summary>
/// Contract for a context that exposes a Companies table set.
/// </summary>
public interface IAcCompanyDbSetBase<TCompany> where TCompany : class, IAcCompanyBase
{
    DbSet<TCompany> Companies { get; set; }
}
