// Wires the client as a host service does, then creates a permission with a child, a profile and a
// user, and prints what the list and get calls return for them.
using Integrate.Identity.WebApi.Dto.Commands.Requests;
using Integrate.Identity.WebAPi.Integration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Profile.Core.ApiIntegration.Configuration;

var services = new ServiceCollection();
services.AddSingleton<IConfiguration>(new ConfigurationBuilder().AddJsonFile(Path.GetFullPath("appsettings.json")).Build());
services.AddSingleton<IApiIntegrationConfiguration, ApiIntegrationConfiguration>();
services.AddIdentityWebApiIntegration();
var identity = services.BuildServiceProvider().GetRequiredService<IIdentityApiIntegration>();

await identity.CreatePermission(new("Reports", null));
var parent = (await identity.GetFullPermissionList()).Last(p => p.Name == "Reports");
await identity.CreatePermission(new("Reports.View", parent.Id));
Console.WriteLine($"Children of {parent.Name}: {string.Join(", ", await identity.GetPermissionList(parent.Id))}");

await identity.CreateProfile(new("Auditors"));
var profile = (await identity.GetProfileList()).Last(p => p.Name == "Auditors");
Console.WriteLine($"Profile: {await identity.GetProfile(profile.Id)}");

var result = await identity.CreateUser(new CreateUserRequest("ann", "secret", 1, false));
Console.WriteLine($"Create user: {result!.Success} {result.Message}");
Console.WriteLine($"User: {await identity.GetUserByName("ann")}");
