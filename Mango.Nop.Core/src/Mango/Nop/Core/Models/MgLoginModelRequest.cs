using TaldeLix.Interfaces;

namespace Mango.Nop.Core.Models;

/// <summary>
/// The e-mail and password a user logs in with.
/// </summary>
public class MgLoginModelRequest : IAcModelDtoBaseEmpty
{
    public MgLoginModelRequest()
    {
    }

    public MgLoginModelRequest(string email, string password)
    {
        Email = email;
        Password = password;
    }

    public string Email { get; set; }

    public string Password { get; set; }
}
