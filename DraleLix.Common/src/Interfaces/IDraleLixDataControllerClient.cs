/*
 * Client data contract that adds a login overload taking an email and a password to the shared
 * controller calls.
 */
using Mango.Nop.Core.Models;

namespace DraleLix.Common.Interfaces;

public interface IDraleLixDataControllerClient : IDraleLixDataControllerCommon
{
    Task<MgLoginModelResponse> LoginMeasuringUser(string customerEmail, string customerPassword);
}
