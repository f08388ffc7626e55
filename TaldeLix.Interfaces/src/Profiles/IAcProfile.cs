using TaldeLix.Interfaces.Addresses;
using TaldeLix.Interfaces.Addresses.Dtos;
using TaldeLix.Interfaces.Profiles.Dtos;

namespace TaldeLix.Interfaces.Profiles;

/// <summary>
/// A profile entity owning one address.
/// </summary>
public interface IAcProfile<TAddress> : IAcProfileDtoBase, IAcAddressRelation<TAddress>
    where TAddress : class, IAcAddressDtoBase
{
    void SetAddress(TAddress address);
}

/// <summary>
/// An entity that owns one profile, by key and by navigation.
/// </summary>
public interface IAcProfileRelation<TProfile> where TProfile : class, IAcProfileDtoBase
{
    Guid ProfileId { get; set; }
    TProfile Profile { get; set; }
}
