// Replacement for the maker's core library, which can't be had: where a client finds its base URL.
using Microsoft.Extensions.Configuration;

namespace Profile.Core.ApiIntegration.Configuration;

public interface IApiIntegrationConfiguration
{
    string GetBaseUrl(string name);
}

/// <summary>
/// Reads the base URL of the service named <c>name</c> from the setting <c>ApiIntegration:{name}</c>.
/// </summary>
public class ApiIntegrationConfiguration(IConfiguration configuration) : IApiIntegrationConfiguration
{
    public string GetBaseUrl(string name) => configuration[$"ApiIntegration:{name}"]!;
}
