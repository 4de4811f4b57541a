/*
 * These records are what the identity client's read calls return, filled from the service's JSON
 * answers. Several come in a list form and a single form with the same members. Tests compare the
 * single forms by record value equality and filter the access forms on HasAccess.
 */
namespace Integrate.Identity.WebApi.Dto.Queries.Results;

public record PermissionListResult(int Id, string Name, int? ParentId);
public record PermissionResult(int Id, string Name, int? ParentId);
public record PolicyResult(List<string> Permissions);

public record ProfileListResult(int Id, string Name);
public record ProfileResult(int Id, string Name);
/// <summary>
/// The list holds every permission, and HasAccess marks those the profile holds, so callers filter
/// on it.
/// </summary>
public record PermissionAccessListResult(int Id, string Name, int? ParentId, bool HasAccess);
public record ProfilePermissionListResult(int Id, string Name);

public record RoleResult(int Id, string Name);
public record UserRoleListResult(int Id, string Name);

public record UserListResult(int Id, string Username);
public record UserResult(int Id, string Username, int EmployerId, bool IsPrimaryHost);
public record IsPrimaryHostUserResult(bool IsPrimaryHostUser);

public record UserEmployerListResult(int EmployerId);

public record UserLocationListResult(int Id, string Name);
public record HasAllLocationAccessResult(bool HasAllLocationAccess);
public record UserLocationNoAccessListResult(List<UserLocationListResult> Locations);
/// <summary>
/// Like the permission access list, this lists locations with a flag for the ones the user may
/// reach.
/// </summary>
public record UserLocationAccessTreeResult(int Id, string Name, int EmployerId, bool HasAccess);
