/*
 * Registers IdentityApiIntegration as the transient IIdentityApiIntegration, so every resolution
 * gets a new instance.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Integrate.Identity.WebAPi.Integration;

public static class ServiceExtension
{
    public static void AddIdentityWebApiIntegration(this IServiceCollection services)
    {
        services.AddTransient<IIdentityApiIntegration, IdentityApiIntegration>();
    }
}
