/*
 * Exposes a DbSet of addresses; the two-parameter profile set interface inherits it to reach
 * addresses.
 */
using TaldeLix.Interfaces.Addresses.Dtos;
using Microsoft.EntityFrameworkCore;

namespace TaldeLix.Database.DbSets.Addresses;

public interface IAcAddressDbSetBase<TAddress> where TAddress : class, IAcAddressDtoBase
{
    DbSet<TAddress> Addresses { get; set; }
}
