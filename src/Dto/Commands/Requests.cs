/*
 * Each record is the body of one write call on the identity client, sent as JSON. Ids name
 * existing permissions, profiles, users, employers and locations. List members carry a whole set
 * of ids, which the tests send as collection literals.
 */
namespace Integrate.Identity.WebApi.Dto.Commands.Requests;

/// <summary>
/// A null ParentId makes a top-level permission; the child in the example and tests passes its
/// parent's id.
/// </summary>
public record CreatePermissionRequest(string Name, int? ParentId);
public record UpdatePermissionRequest(int Id, string Name, int? ParentId);
public record DeletePermissionRequest(int Id);

public record CreateProfileRequest(string Name);
public record UpdateProfileRequest(int Id, string Name);
public record DeleteProfileRequest(int Id);
public record UpdateProfilePermissionsRequest(int ProfileId, List<int> PermissionIds);

public record UpdateUserRolesRequest(int UserId, List<int> RoleIds);

public record CreateUserRequest(string Username, string Password, int EmployerId, bool IsPrimaryHost);
public record UpdateUserRequest(int Id, string Username, int EmployerId, bool IsPrimaryHost);
public record DeleteUserRequest(int Id);
public record ResetUserPasswordRequest(int Id, string Password);

public record CreateUserEmployerRequest(int UserId, int EmployerId);
public record EnsureEmployerAccessRequest(int UserId, int EmployerId);
public record DeleteUserEmployerRequest(int UserId, int EmployerId);

public record ImportUserRequest(string Username, int EmployerId);

/// <summary>
/// The tests set a user's locations to [3] with this record and then add [1] with
/// AddUserLocationsRequest, which leaves the user with [1, 3].
/// </summary>
public record UpdateUserLocationsRequest(int UserId, List<int> LocationIds);
public record AddUserToAllLocationsRequest(int UserId);
public record AddUserLocationsRequest(int UserId, List<int> LocationIds);

public record UpdateUserPermissionsRequest(int UserId, List<int> PermissionIds);
