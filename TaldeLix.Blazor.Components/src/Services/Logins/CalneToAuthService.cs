/*
 * Exposes an overridable Logout that does nothing unless a subclass overrides it.
 */
using TaldeLix.Core.Loggers;
using Microsoft.AspNetCore.Components;

namespace TaldeLix.Blazor.Components.Services.Logins;

public class CalneToAuthService
{
    public virtual void Logout(){}
}
