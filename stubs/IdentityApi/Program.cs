// Stand-in for the identity service, not the service: an in-memory minimal API that answers the
// routes the client builds. Roles and locations come from appsettings.json, the rest from what is posted.
using System.Text;
using System.Text.Json.Serialization;

var app = WebApplication.Create(args);
var roles = app.Configuration.GetSection("Roles").Get<List<Role>>()!;
var locations = app.Configuration.GetSection("Locations").Get<List<Location>>()!;
var permissions = new Dictionary<int, Permission>();
var profiles = new Dictionary<int, Profile>();
var users = new Dictionary<int, User>();
var userEmployers = new HashSet<(int UserId, int EmployerId)>();
var nextId = 0;
var gate = new SemaphoreSlim(1);
app.Use(async (context, next) => { await gate.WaitAsync(); try { await next(); } finally { gate.Release(); } });

object Done(bool success, string? message = null) => new { success, message };
object IfKnown<T>(Dictionary<int, T> items, int id, Action change)
{
    if (!items.ContainsKey(id)) return Done(false, $"Unknown id {id}");
    change();
    return Done(true);
}
bool Taken(string username, int id = 0) => users.Values.Any(u => u.Username == username && u.Id != id);
object AddUser(string username, string password, int employerId, bool isPrimaryHost)
{
    if (Taken(username)) return Done(false, $"Username {username} is taken");
    users[++nextId] = new(nextId, username, password, employerId, isPrimaryHost);
    return Done(true);
}
List<int> Of(int userId, Func<User, List<int>> pick) => users.TryGetValue(userId, out var u) ? pick(u) : [];
IEnumerable<object> Access(IEnumerable<Permission> items, List<int> ids) =>
    items.Select(p => new { p.Id, p.Name, p.ParentId, HasAccess = ids.Contains(p.Id) });
string ProfileReport() => string.Join("\n", profiles.Values.SelectMany(p =>
    p.Permissions.Where(permissions.ContainsKey).Select(id => $"{p.Name}: {permissions[id].Name}")));
string UserReport(int userId) => string.Join("\n",
    Of(userId, u => u.Permissions).Where(permissions.ContainsKey).Select(id => $"{users[userId].Username}: {permissions[id].Name}"));

app.MapGet("/Permission/v1/GetFullList", () => permissions.Values);
app.MapGet("/Permission/v1/GetList/{parentId}", (int parentId) => permissions.Values.Where(p => p.ParentId == parentId));
app.MapGet("/Permission/v1/Get/{id}", (int id) => permissions.GetValueOrDefault(id));
app.MapPost("/Permission/v1/Create", (Body b) => { permissions[++nextId] = new(nextId, b.Name!, b.ParentId); return Done(true); });
app.MapPost("/Permission/v1/Update", (Body b) => IfKnown(permissions, b.Id, () => permissions[b.Id] = new(b.Id, b.Name!, b.ParentId)));
app.MapPost("/Permission/v1/Delete", (Body b) => IfKnown(permissions, b.Id, () => permissions.Remove(b.Id)));

app.MapGet("/Policy/v1/Get", () => new { Permissions = permissions.Values.Select(p => p.Name) });

app.MapGet("/Profile/v1/GetList", () => profiles.Values);
app.MapGet("/Profile/v1/Get/{id}", (int id) => profiles.GetValueOrDefault(id));
app.MapPost("/Profile/v1/Create", (Body b) => { profiles[++nextId] = new(nextId, b.Name!); return Done(true); });
app.MapPost("/Profile/v1/Update", (Body b) => IfKnown(profiles, b.Id, () => profiles[b.Id] = profiles[b.Id] with { Name = b.Name! }));
app.MapPost("/Profile/v1/Delete", (Body b) => IfKnown(profiles, b.Id, () => profiles.Remove(b.Id)));

app.MapPost("/ProfilePermission/v1/Update", (Body b) => IfKnown(profiles, b.ProfileId, () => profiles[b.ProfileId].Permissions = b.PermissionIds!));
app.MapGet("/ProfilePermission/v1/GetList/{profileId}", (int profileId) =>
    Access(permissions.Values, profiles.GetValueOrDefault(profileId)?.Permissions ?? []));
app.MapGet("/ProfilePermission/v1/GetPermissionList/{profileId}/{includeTopLevel}", (int profileId, bool includeTopLevel) =>
    permissions.Values.Where(p => (profiles.GetValueOrDefault(profileId)?.Permissions ?? []).Contains(p.Id) && (includeTopLevel || p.ParentId != null)));

app.MapGet("/Reports/v1/GetProfilePermissions", () => Results.Json(ProfileReport()));
app.MapGet("/Reports/v1/GetProfilePermissionsXls", () => Encoding.UTF8.GetBytes(ProfileReport()));
app.MapGet("/Reports/v1/GetProfilePermissionsPdf", () => Encoding.UTF8.GetBytes(ProfileReport()));
app.MapGet("/Reports/v1/GetUserPermissions/{userId}", (int userId) => Results.Json(UserReport(userId)));
app.MapGet("/Reports/v1/GetUserPermissionsXls/{userId}", (int userId) => Encoding.UTF8.GetBytes(UserReport(userId)));
app.MapGet("/Reports/v1/GetUserPermissionsPdf/{userId}", (int userId) => Encoding.UTF8.GetBytes(UserReport(userId)));

app.MapGet("/Role/v1/GetList", () => roles);
app.MapGet("/Role/v1/GetUserList/{userId}", (int userId) => roles.Where(r => Of(userId, u => u.Roles).Contains(r.Id)));
app.MapPost("/Role/v1/UpdateUser", (Body b) => IfKnown(users, b.UserId, () => users[b.UserId].Roles = b.RoleIds!));

app.MapGet("/User/v1/GetList", () => users.Values);
app.MapGet("/User/v1/GetListForPhysical/{employerId}", (int employerId) => users.Values.Where(u => u.EmployerId == employerId));
app.MapGet("/User/v1/GetListForLogical/{employerId}", (int employerId) => users.Values.Where(u => userEmployers.Contains((u.Id, employerId))));
app.MapGet("/User/v1/GetPrimaryHostList", () => users.Values.Where(u => u.IsPrimaryHost));
app.MapGet("/User/v1/GetFilteredList/{filters}", (string filters) => users.Values.Where(u => u.Username.Contains(filters)));
app.MapGet("/User/v1/Get/{id}", (int id) => users.GetValueOrDefault(id));
app.MapGet("/User/v1/GetByName/{username}", (string username) => users.Values.FirstOrDefault(u => u.Username == username));
app.MapGet("/User/v1/GetIsPrimaryHostUser/{userId}", (int userId) =>
    users.TryGetValue(userId, out var u) ? new { IsPrimaryHostUser = u.IsPrimaryHost } : null);
app.MapPost("/User/v1/Create", (Body b) => AddUser(b.Username!, b.Password!, b.EmployerId, b.IsPrimaryHost));
app.MapPost("/User/v1/Update", (Body b) => Taken(b.Username!, b.Id) ? Done(false, $"Username {b.Username} is taken")
    : IfKnown(users, b.Id, () => users[b.Id] = users[b.Id] with { Username = b.Username!, EmployerId = b.EmployerId, IsPrimaryHost = b.IsPrimaryHost }));
app.MapPost("/User/v1/Delete", (Body b) => IfKnown(users, b.Id, () => users.Remove(b.Id)));
app.MapPost("/User/v1/ResetPassword", (Body b) => IfKnown(users, b.Id, () => users[b.Id] = users[b.Id] with { Password = b.Password! }));

app.MapGet("/UserEmployer/v1/GetList/{userId}", (int userId) =>
    userEmployers.Where(e => e.UserId == userId).Select(e => new { e.EmployerId }));
app.MapPost("/UserEmployer/v1/Create", (Body b) => userEmployers.Contains((b.UserId, b.EmployerId))
    ? Done(false, "The user has that employer already") : IfKnown(users, b.UserId, () => userEmployers.Add((b.UserId, b.EmployerId))));
app.MapPost("/UserEmployer/v1/EnsureAccess", (Body b) => IfKnown(users, b.UserId, () => userEmployers.Add((b.UserId, b.EmployerId))));
app.MapPost("/UserEmployer/v1/Delete", (Body b) =>
    userEmployers.Remove((b.UserId, b.EmployerId)) ? Done(true) : Done(false, "The user has no such employer"));

app.MapPost("/UserImport/v1/ImportUser", (Body b) => AddUser(b.Username!, "", b.EmployerId, false));

app.MapGet("/UserLocation/v1/GetList/{userId}", (int userId) => locations.Where(l => Of(userId, u => u.Locations).Contains(l.Id)));
app.MapGet("/UserLocation/v1/GetHasAllAccess/{userId}", (int userId) =>
    users.TryGetValue(userId, out var u) ? new { HasAllLocationAccess = u.AllLocations } : null);
app.MapPost("/UserLocation/v1/AddAllAccess", (Body b) => IfKnown(users, b.UserId, () => users[b.UserId].AllLocations = true));
app.MapPost("/UserLocation/v1/Update", (Body b) => IfKnown(users, b.UserId, () => users[b.UserId].Locations = b.LocationIds!));
app.MapPost("/UserLocation/v1/AddLocations", (Body b) => IfKnown(users, b.UserId, () => users[b.UserId].Locations.AddRange(b.LocationIds!.Except(users[b.UserId].Locations))));
app.MapGet("/UserLocation/v1/GetNoAccessSearchList/{userId}/{employerId}/{searchPhrase?}", (int userId, int employerId, string? searchPhrase) =>
    new { Locations = locations.Where(l => l.EmployerId == employerId && !Of(userId, u => u.Locations).Contains(l.Id) && l.Name.Contains(searchPhrase ?? "")) });
app.MapGet("/UserLocation/v1/GetAccessTree/{userId}", (int userId) =>
    locations.Select(l => new { l.Id, l.Name, l.EmployerId, HasAccess = Of(userId, u => u.Locations).Contains(l.Id) }));

app.MapPost("/UserPermission/v1/Update", (Body b) => IfKnown(users, b.UserId, () => users[b.UserId].Permissions = b.PermissionIds!));
app.MapGet("/UserPermission/v1/GetUserTree/{userId}", (int userId) => Access(permissions.Values, Of(userId, u => u.Permissions)));
app.MapGet("/UserPermission/v1/GetParentUserTree/{userId}/{parentUserId}", (int userId, int parentUserId) =>
    Access(permissions.Values.Where(p => Of(parentUserId, u => u.Permissions).Contains(p.Id)), Of(userId, u => u.Permissions)));

app.Run();

record Role(int Id, string Name);
record Location(int Id, string Name, int EmployerId);
record Permission(int Id, string Name, int? ParentId);
record Profile(int Id, string Name) { public List<int> Permissions = []; }
record User(int Id, string Username, [property: JsonIgnore] string Password, int EmployerId, bool IsPrimaryHost)
{
    public List<int> Roles = [], Permissions = [], Locations = [];
    public bool AllLocations;
}
/// <summary>Every posted body: each request fills the members it has.</summary>
record Body(int Id, string? Name, int? ParentId, int ProfileId, int UserId, string? Username, string? Password,
    int EmployerId, bool IsPrimaryHost, List<int>? RoleIds, List<int>? PermissionIds, List<int>? LocationIds);
