// Replacement for the maker's core library, which can't be had: the base class of the typed clients.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Http;
using Profile.Core.ApiIntegration.Configuration;
using Profile.Core.Domain.Commands;

namespace Profile.Core.ApiIntegration;

/// <summary>
/// Sends GET and POST requests as JSON to the service configured under the client's name, through
/// one shared HttpClient, and deserialises the answers.
/// </summary>
public abstract class ApiIntegration
{
    private static readonly HttpClient Client = new();
    private readonly string baseUrl;
    private readonly IHttpContextAccessor? httpContextAccessor;

    protected ApiIntegration(string name, IApiIntegrationConfiguration configuration) : this(name, configuration, null) { }

    protected ApiIntegration(string name, IApiIntegrationConfiguration configuration, IHttpContextAccessor? httpContextAccessor)
    {
        this.baseUrl = configuration.GetBaseUrl(name);
        this.httpContextAccessor = httpContextAccessor;
    }

    protected Uri CreateRequestUri(string path) => new(this.baseUrl.TrimEnd('/') + "/" + path);

    protected async Task<T?> GetAsync<T>(Uri uri, string? token = null)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, uri);
        return await this.SendAsync<T>(request, token);
    }

    protected async Task<ICommandResult?> PostAsync<T>(Uri uri, T dto)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = JsonContent.Create(dto) };
        return await this.SendAsync<CommandResult>(request, null);
    }

    /// <summary>
    /// An explicit token goes out as a bearer token; without one, the Authorization header of the
    /// current request is forwarded when an accessor was given.
    /// </summary>
    private async Task<T?> SendAsync<T>(HttpRequestMessage request, string? token)
    {
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        else if (this.httpContextAccessor?.HttpContext?.Request.Headers.Authorization.ToString() is { Length: > 0 } header)
            request.Headers.TryAddWithoutValidation("Authorization", header);
        using var response = await Client.SendAsync(request);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadFromJsonAsync<T>();
    }
}
