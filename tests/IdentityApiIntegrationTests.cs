/*
 * These integration tests drive the identity client against a service that runs inside the test
 * process on a real loopback port. IdentityService starts that server once and builds the client
 * through the same registration a host uses. xUnit shares this fixture with every test of the
 * class, so data that one test creates stays visible to the others. That is why each test uses
 * names of its own and some assertions use Contains rather than equality. The helpers create an
 * entity and then look up its id by name. The Authorization test builds its own host, which both
 * calls the client and answers it.
 */
using System.Text;
using Integrate.Identity.WebApi.Dto.Queries.Results;
using Integrate.Identity.WebAPi.Integration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Profile.Core.ApiIntegration.Configuration;
using Profile.Core.Domain.Commands;
using Xunit;

namespace Integrate.Identity.WebApi.Integration.Tests;

/// <summary>The stand-in service on a loopback port, and the client wired to it as a host service wires it.</summary>
public sealed class IdentityService : IDisposable
{
    private readonly WebApplicationFactory<Program> factory = new();
    public IIdentityApiIntegration Identity { get; }

    public IdentityService()
    {
        // Port 0 lets the system pick a free port. A real socket is needed because the client
        // sends through an HttpClient of its own rather than one from the factory.
        this.factory.UseKestrel(0);
        // The server is started before BaseAddress is read for the configuration below.
        this.factory.StartServer();
        var services = new ServiceCollection();
        // The client looks up its base URL under ApiIntegration:IdentityApi.
        services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
            .AddInMemoryCollection([new("ApiIntegration:IdentityApi", this.factory.ClientOptions.BaseAddress.ToString())]).Build());
        services.AddSingleton<IApiIntegrationConfiguration, ApiIntegrationConfiguration>();
        services.AddIdentityWebApiIntegration();
        this.Identity = services.BuildServiceProvider().GetRequiredService<IIdentityApiIntegration>();
    }

    public void Dispose() => this.factory.Dispose();
}

public class IdentityApiIntegrationTests(IdentityService service) : IClassFixture<IdentityService>
{
    private readonly IIdentityApiIntegration identity = service.Identity;

    /// <summary>
    /// This awaits a write and asserts it reported success, so a refused write fails the calling
    /// test at that point.
    /// </summary>
    private static async Task Ok(Task<ICommandResult> call) => Assert.True((await call).Success);

    private async Task<int> NewPermission(string name, int? parentId = null)
    {
        await Ok(this.identity.CreatePermission(new(name, parentId)));
        // Single throws if another test in the shared fixture already created this name, so every
        // test picks names no other test uses.
        return (await this.identity.GetFullPermissionList()).Single(p => p.Name == name).Id;
    }

    private async Task<int> NewProfile(string name)
    {
        await Ok(this.identity.CreateProfile(new(name)));
        return (await this.identity.GetProfileList()).Single(p => p.Name == name).Id;
    }

    private async Task<int> NewUser(string username, int employerId = 1)
    {
        await Ok(this.identity.CreateUser(new(username, "secret", employerId, false)));
        return (await this.identity.GetUserList()).Single(u => u.Username == username).Id;
    }

    [Fact]
    public async Task Permissions()
    {
        var parent = await this.NewPermission("Orders");
        var child = await this.NewPermission("Orders.Edit", parent);
        // The child must be the only permission under the parent.
        Assert.Equal(child, Assert.Single(await this.identity.GetPermissionList(parent)).Id);
        await Ok(this.identity.UpdatePermission(new(child, "Orders.Write", parent)));
        Assert.Equal(new PermissionResult(child, "Orders.Write", parent), await this.identity.GetPermission(child));
        await Ok(this.identity.DeletePermission(new(child)));
        // After the delete, the parent has no children left.
        Assert.Empty(await this.identity.GetPermissionList(parent));
    }

    [Fact]
    public async Task Policy()
    {
        await this.NewPermission("Policy.Read");
        // The policy lists permission names. Contains is used because other tests add permissions
        // to the same service.
        Assert.Contains("Policy.Read", (await this.identity.GetPolicy()).Permissions);
    }

    [Fact]
    public async Task Profiles()
    {
        var id = await this.NewProfile("Clerks");
        await Ok(this.identity.UpdateProfile(new(id, "Senior clerks")));
        Assert.Equal(new ProfileResult(id, "Senior clerks"), await this.identity.GetProfile(id));
        await Ok(this.identity.DeleteProfile(new(id)));
        Assert.DoesNotContain(await this.identity.GetProfileList(), p => p.Id == id);
    }

    [Fact]
    public async Task ProfilePermissions()
    {
        var top = await this.NewPermission("Stock");
        var sub = await this.NewPermission("Stock.Count", top);
        var profile = await this.NewProfile("Counters");
        await Ok(this.identity.UpdateProfilePermission(new(profile, [top, sub])));
        // With includeTopLevel true, both permissions come back. With false, top is dropped
        // because it has no parent, which leaves only sub.
        Assert.Equal([top, sub], (await this.identity.GetProfilePermissionList(profile, true)).Select(p => p.Id));
        Assert.Equal([sub], (await this.identity.GetProfilePermissionList(profile, false)).Select(p => p.Id));
        // The access list covers every permission in the service, so it is filtered by HasAccess
        // before the comparison.
        Assert.Equal([top, sub], (await this.identity.GetProfilePermissionAccessList(profile)).Where(p => p.HasAccess).Select(p => p.Id));
    }

    [Fact]
    public async Task Reports()
    {
        var permission = await this.NewPermission("Invoices");
        var profile = await this.NewProfile("Billing");
        var user = await this.NewUser("rita");
        await Ok(this.identity.UpdateProfilePermission(new(profile, [permission])));
        await Ok(this.identity.UpdateUserPermissions(new(user, [permission])));
        // The profile report spans all profiles, including those of other tests, hence Contains.
        // The user report below covers one user, so it is compared exactly.
        Assert.Contains("Billing: Invoices", await this.identity.GetProfilePermissionsReport());
        // The Xls and Pdf calls return bytes, which are read back here as UTF-8 text.
        Assert.Contains("Billing: Invoices", Encoding.UTF8.GetString(await this.identity.GetProfilePermissionsReportXls()));
        Assert.Contains("Billing: Invoices", Encoding.UTF8.GetString(await this.identity.GetProfilePermissionsReportPdf()));
        Assert.Equal("rita: Invoices", await this.identity.GetUserPermissionsReport(user));
        Assert.Equal("rita: Invoices", Encoding.UTF8.GetString(await this.identity.GetUserPermissionsReportXls(user)));
        Assert.Equal("rita: Invoices", Encoding.UTF8.GetString(await this.identity.GetUserPermissionsReportPdf(user)));
    }

    [Fact]
    public async Task Roles()
    {
        // This takes whichever role ends the list, so the list must not be empty.
        var role = (await this.identity.GetRoleList()).Last();
        var user = await this.NewUser("rolf");
        await Ok(this.identity.UpdateUserRoles(new(user, [role.Id])));
        Assert.Equal(role.Name, Assert.Single(await this.identity.GetUserRoleList(user)).Name);
    }

    [Fact]
    public async Task Users()
    {
        await Ok(this.identity.CreateUser(new("hanna", "secret", 7, true)));
        var user = await this.identity.GetUserByName("hanna");
        // The record compares by value, so this one check covers the name, the employer and the
        // primary-host flag together.
        Assert.Equal(new UserResult(user.Id, "hanna", 7, true), user);
        Assert.Contains(await this.identity.GetUserList(), u => u.Id == user.Id);
        // Single holds because no other test creates a user with employer 7.
        Assert.Equal(user.Id, Assert.Single(await this.identity.GetUserListForPhysical(7)).Id);
        // hanna is the only user any test creates with IsPrimaryHost true.
        Assert.Equal(user.Id, Assert.Single(await this.identity.GetPrimaryHostUserList()).Id);
        // The filter ann finds hanna, so it matches part of a name, and no other test's username
        // contains ann.
        Assert.Equal(user.Id, Assert.Single(await this.identity.GetUserFilteredList("ann")).Id);
        // A backslash in the name must travel through the GetByName path and find the same id that
        // NewUser returned.
        Assert.Equal(await this.NewUser("ACME\\ola"), (await this.identity.GetUserByName("ACME\\ola")).Id);
        Assert.True((await this.identity.GetIsPrimaryHostUser(user.Id)).IsPrimaryHostUser);
        // This moves the user to employer 8 and clears the flag, and the next read checks all
        // three changes.
        await Ok(this.identity.UpdateUser(new(user.Id, "hanna.b", 8, false)));
        Assert.Equal(new UserResult(user.Id, "hanna.b", 8, false), await this.identity.GetUser(user.Id));
        await Ok(this.identity.ResetUserPassword(new(user.Id, "changed")));
        await Ok(this.identity.DeleteUser(new(user.Id)));
        // After the delete, a get of the id gives null rather than throwing.
        Assert.Null(await this.identity.GetUser(user.Id));
    }

    [Fact]
    public async Task UserEmployers()
    {
        var user = await this.NewUser("emil");
        await Ok(this.identity.CreateUserEmployer(new(user, 20)));
        // A second create of the same user and employer pair is refused.
        Assert.False((await this.identity.CreateUserEmployer(new(user, 20))).Success);
        await Ok(this.identity.EnsureUserEmployerAccess(new(user, 21)));
        Assert.Equal([20, 21], (await this.identity.GetUserEmployerList(user)).Select(e => e.EmployerId));
        // The logical list for employer 21 finds the user through the link just added, not through
        // the user's own employer 1.
        Assert.Equal(user, Assert.Single(await this.identity.GetUserListForLogical(21)).Id);
        await Ok(this.identity.DeleteUserEmployer(new(user, 20)));
        Assert.Equal(21, Assert.Single(await this.identity.GetUserEmployerList(user)).EmployerId);
    }

    [Fact]
    public async Task UserImport()
    {
        await Ok(this.identity.ImportUser(new("ivan", 30)));
        // An import sends only a name and an employer, and that employer comes back on the new
        // user.
        Assert.Equal(30, (await this.identity.GetUserByName("ivan")).EmployerId);
    }

    [Fact]
    public async Task UserLocations()
    {
        var user = await this.NewUser("lena");
        // From here on, the user holds location 3 only.
        await Ok(this.identity.UpdateUserLocation(new(user, [3])));
        // With no phrase, the list is every employer-1 location the user lacks, here 1 and 2.
        Assert.Equal([1, 2], (await this.identity.GetUserLocationNoAccessSearchList(user, 1, null)).Locations.Select(l => l.Id));
        // The phrase narrows the list to location 2.
        Assert.Equal([2], (await this.identity.GetUserLocationNoAccessSearchList(user, 1, "South")).Locations.Select(l => l.Id));
        // The result is empty only if the question mark travels inside the phrase. Sent raw, it
        // would start the query string and the search would be for South again.
        Assert.Empty((await this.identity.GetUserLocationNoAccessSearchList(user, 1, "South?")).Locations);
        await Ok(this.identity.AddUserLocations(new(user, [1])));
        // Adding 1 keeps 3, giving [1, 3].
        Assert.Equal([1, 3], (await this.identity.GetUserLocationList(user)).Select(l => l.Id));
        Assert.Equal([1, 3], (await this.identity.GetUserLocationAccessTree(user)).Where(l => l.HasAccess).Select(l => l.Id));
        // All-location access is a separate flag, false until AddUserLocationAllAccess sets it.
        Assert.False((await this.identity.GetUserHasAllLocationAccess(user)).HasAllLocationAccess);
        await Ok(this.identity.AddUserLocationAllAccess(new(user)));
        Assert.True((await this.identity.GetUserHasAllLocationAccess(user)).HasAllLocationAccess);
    }

    [Fact]
    public async Task UserPermissions()
    {
        var read = await this.NewPermission("Files.Read");
        var write = await this.NewPermission("Files.Write");
        var parent = await this.NewUser("paul");
        var user = await this.NewUser("chris");
        await Ok(this.identity.UpdateUserPermissions(new(parent, [read, write])));
        await Ok(this.identity.UpdateUserPermissions(new(user, [read])));
        // The user's own tree marks only read.
        Assert.Equal([read], (await this.identity.GetUserPermissionTree(user)).Where(p => p.HasAccess).Select(p => p.Id));
        var tree = await this.identity.GetParentUserPermissionTree(user, parent);
        // The parent tree lists only paul's permissions and marks which of them chris holds: read
        // yes, write no.
        Assert.Equal([(read, true), (write, false)], tree.Select(p => (p.Id, p.HasAccess)));
    }

    [Fact]
    public async Task ErrorPaths()
    {
        // Ids are never negative here, so the update of -1 reports failure with a message instead
        // of throwing.
        var result = await this.identity.UpdateProfile(new(-1, "Nobody"));
        Assert.False(result.Success);
        Assert.NotEmpty(result.Message);
        // A read of an unknown id gives null.
        Assert.Null(await this.identity.GetUser(-1));
        // A filter containing a slash makes the call fail with HttpRequestException instead of
        // returning a list.
        await Assert.ThrowsAsync<HttpRequestException>(() => this.identity.GetUserFilteredList("a/b"));
    }

    [Fact]
    public async Task Authorization()
    {
        // A host that receives requests, calls the client from them, and also records what the client sends.
        var builder = WebApplication.CreateBuilder();
        builder.Services.AddSingleton<IApiIntegrationConfiguration, ApiIntegrationConfiguration>();
        // The accessor lets the client forward the Authorization header of the request it is
        // called from.
        builder.Services.AddHttpContextAccessor();
        builder.Services.AddIdentityWebApiIntegration();
        await using var app = builder.Build();
        // The route below writes the Authorization header the client sent into this variable.
        string received = null;
        app.MapGet("/User/v1/GetByName/{username}", (HttpRequest request) => { received = request.Headers.Authorization; return (object)null; });
        // /relay calls the client while handling a request, so the accessor has a current request
        // to forward from.
        app.MapGet("/relay", (IIdentityApiIntegration identity) => identity.GetUserByName("ann"));
        app.Urls.Add("http://127.0.0.1:0");
        await app.StartAsync();
        // The port is known only after start. The client reads this setting when it is first
        // resolved, which happens after this line.
        app.Configuration["ApiIntegration:IdentityApi"] = app.Urls.Single();

        // An explicit token goes out as a Bearer header.
        await app.Services.GetRequiredService<IIdentityApiIntegration>().GetUserByName("ann", "explicit");
        Assert.Equal("Bearer explicit", received);

        using var caller = new HttpClient { BaseAddress = new(app.Urls.Single()) };
        caller.DefaultRequestHeaders.Add("Authorization", "Bearer incoming");
        // /relay passes no token, so the client forwards the caller's header unchanged.
        await caller.GetAsync("relay");
        Assert.Equal("Bearer incoming", received);
    }
}
