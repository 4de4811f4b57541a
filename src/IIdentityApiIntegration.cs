/*
 * Declares the asynchronous contract for an identity service covering permissions, the policy,
 * profiles, roles, users, user employers and user locations. Queries return typed result objects
 * or lists of them. Every method that takes a request object returns an ICommandResult, so callers
 * check that result rather than receiving a typed payload. The interface fixes no call order or
 * shared state; each implementation decides how the tasks are fulfilled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Integrate.Identity.WebApi.Dto.Commands.Requests;
using Integrate.Identity.WebApi.Dto.Queries.Results;
using Profile.Core.Domain.Commands;

namespace Integrate.Identity.WebAPi.Integration;

public interface IIdentityApiIntegration
{
    /// <summary>
    /// Takes no parent argument, unlike GetPermissionList, which narrows the list by parentId.
    /// </summary>
    Task<List<PermissionListResult>> GetFullPermissionList();
    Task<List<PermissionListResult>> GetPermissionList(int parentId);
    Task<PermissionResult> GetPermission(int id);
    Task<ICommandResult> CreatePermission(CreatePermissionRequest dto);
    Task<ICommandResult> UpdatePermission(UpdatePermissionRequest dto);
    Task<ICommandResult> DeletePermission(DeletePermissionRequest dto);

    /// <summary>
    /// Takes no arguments and returns a single policy result rather than a list.
    /// </summary>
    Task<PolicyResult> GetPolicy();

    Task<List<ProfileListResult>> GetProfileList();
    Task<ProfileResult> GetProfile(int id);
    Task<ICommandResult> CreateProfile(CreateProfileRequest dto);
    Task<ICommandResult> UpdateProfile(UpdateProfileRequest dto);
    Task<ICommandResult> DeleteProfile(DeleteProfileRequest dto);
    Task<List<PermissionAccessListResult>> GetProfilePermissionAccessList(int profileId);
    /// <summary>
    /// The includeTopLevel flag is chosen by the caller and passed through with the profile id.
    /// </summary>
    Task<List<ProfilePermissionListResult>> GetProfilePermissionList(int profileId, bool includeTopLevel);
    Task<ICommandResult> UpdateProfilePermission(UpdateProfilePermissionsRequest dto);
    /// <summary>
    /// The same profile report is offered three ways: as a string here, and as raw byte arrays in
    /// the Xls and Pdf variants, which leave saving or streaming the bytes to the caller.
    /// </summary>
    Task<string> GetProfilePermissionsReport();
    Task<byte[]> GetProfilePermissionsReportXls();
    Task<byte[]> GetProfilePermissionsReportPdf();
    /// <summary>
    /// Mirrors the three profile report forms, scoped to one user id.
    /// </summary>
    Task<string> GetUserPermissionsReport(int userId);
    Task<byte[]> GetUserPermissionsReportXls(int userId);
    Task<byte[]> GetUserPermissionsReportPdf(int userId);

    Task<List<RoleResult>> GetRoleList();
    Task<List<UserRoleListResult>> GetUserRoleList(int userId);
    Task<ICommandResult> UpdateUserRoles(UpdateUserRolesRequest dto);

    Task<List<UserListResult>> GetUserList();
    Task<List<UserListResult>> GetUserListForPhysical(int employerId);
    Task<List<UserListResult>> GetUserListForLogical(int employerId);
    Task<List<UserListResult>> GetPrimaryHostUserList();
    /// <summary>
    /// Filters arrive as one string, and this contract does not define their format.
    /// </summary>
    Task<List<UserListResult>> GetUserFilteredList(string filters);
    Task<UserResult> GetUser(int id);
    /// <summary>
    /// The token parameter defaults to null, so callers may omit it.
    /// </summary>
    Task<UserResult> GetUserByName(string username, string token = null);
    Task<IsPrimaryHostUserResult> GetIsPrimaryHostUser(int userId);
    Task<ICommandResult> CreateUser(CreateUserRequest dto);
    Task<ICommandResult> UpdateUser(UpdateUserRequest dto);
    Task<ICommandResult> DeleteUser(DeleteUserRequest dto);
    Task<ICommandResult> ResetUserPassword(ResetUserPasswordRequest dto);

    Task<List<UserEmployerListResult>> GetUserEmployerList(int userId);
    Task<ICommandResult> CreateUserEmployer(CreateUserEmployerRequest dto);
    Task<ICommandResult> EnsureUserEmployerAccess(EnsureEmployerAccessRequest dto);
    Task<ICommandResult> DeleteUserEmployer(DeleteUserEmployerRequest dto);
    Task<ICommandResult> ImportUser(ImportUserRequest dto);

    Task<List<UserLocationListResult>> GetUserLocationList(int userId);
    Task<HasAllLocationAccessResult> GetUserHasAllLocationAccess(int userId);
    /// <summary>
    /// Narrows the search by both employer id and a free-text phrase for the given user.
    /// </summary>
    Task<UserLocationNoAccessListResult> GetUserLocationNoAccessSearchList(int userId, int employerId, string searchPhrase);
    Task<List<UserLocationAccessTreeResult>> GetUserLocationAccessTree(int userId);
    Task<ICommandResult> UpdateUserLocation(UpdateUserLocationsRequest dto);
    Task<ICommandResult> AddUserLocationAllAccess(AddUserToAllLocationsRequest dto);
    Task<ICommandResult> AddUserLocations(AddUserLocationsRequest dto);

    Task<List<PermissionAccessListResult>> GetUserPermissionTree(int userId);
    /// <summary>
    /// Takes two user ids, unlike GetUserPermissionTree, which takes one.
    /// </summary>
    Task<List<PermissionAccessListResult>> GetParentUserPermissionTree(int userId, int parentUserId);
    Task<ICommandResult> UpdateUserPermissions(UpdateUserPermissionsRequest dto);
}
