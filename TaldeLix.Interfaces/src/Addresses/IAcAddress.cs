using TaldeLix.Interfaces.Addresses.Dtos;

namespace TaldeLix.Interfaces.Addresses;

/// <summary>
/// An address entity.
/// </summary>
public interface IAcAddress : IAcAddressDtoBase { }

/// <summary>
/// An entity that owns one address, by key and by navigation.
/// </summary>
public interface IAcAddressRelation<TAddress> where TAddress : class, IAcAddressDtoBase
{
    Guid AddressId { get; set; }
    TAddress Address { get; set; }
}
