/*
 * Wraps the endpoints of the service that the base class knows as IdentityApi as typed async calls
 * covering permissions, policy, profiles, reports, roles, users, employers, locations and user
 * permissions. Each method follows one pattern: it builds a relative path from a controller name,
 * a v1 segment, an action and any route values, then turns it into a full address with the
 * inherited CreateRequestUri. It then awaits the inherited GetAsync for reads or PostAsync for
 * writes. Reads name the type the response is read into, and writes pass their request object and
 * return an ICommandResult. The class declares no fields of its own.
 */
using Integrate.Identity.WebApi.Dto.Commands.Requests;
using Integrate.Identity.WebApi.Dto.Queries.Results;
using Microsoft.AspNetCore.Http;
using Profile.Core.ApiIntegration;
using Profile.Core.ApiIntegration.Configuration;
using Profile.Core.Domain.Commands;

namespace Integrate.Identity.WebAPi.Integration;

/// <summary>
/// Each method hard-codes its route, so a route change on the server has to be mirrored in the path
/// string of the matching method here.
/// </summary>
public class IdentityApiIntegration : ApiIntegration, IIdentityApiIntegration
{
    /// <summary>
    /// Both constructors pass the fixed name IdentityApi and the configuration to the base; this
    /// one passes no IHttpContextAccessor.
    /// </summary>
    public IdentityApiIntegration(IApiIntegrationConfiguration configuration) : base("IdentityApi", configuration) { }
    /// <summary>
    /// The Microsoft dependency injection container picks the constructor with the most parameters
    /// it can satisfy, so this one is used whenever an IHttpContextAccessor is registered and the
    /// other one otherwise.
    /// </summary>
    public IdentityApiIntegration(IApiIntegrationConfiguration configuration, IHttpContextAccessor httpContextAccessor) : base("IdentityApi", configuration, httpContextAccessor) { }

    /// <summary>
    /// Asks for the full list with no parent filter, unlike GetPermissionList below, which narrows
    /// it by parent.
    /// </summary>
    public async Task<List<PermissionListResult>> GetFullPermissionList()
    {
        Uri uri = this.CreateRequestUri($"Permission/v1/GetFullList");
        return await this.GetAsync<List<PermissionListResult>>(uri);
    }

    public async Task<List<PermissionListResult>> GetPermissionList(int parentId)
    {
        // The id becomes plain text in the route; for example, parentId 12 gives
        // Permission/v1/GetList/12.
        Uri uri = this.CreateRequestUri($"Permission/v1/GetList/{parentId}");
        return await this.GetAsync<List<PermissionListResult>>(uri);
    }

    public async Task<PermissionResult?> GetPermission(int id)
    {
        Uri uri = this.CreateRequestUri($"Permission/v1/Get/{id}");
        return await this.GetAsync<PermissionResult>(uri);
    }

    /// <summary>
    /// Every write in the class goes through PostAsync, so only the action name in the path
    /// (Create, Update or Delete) tells the server which change to make.
    /// </summary>
    public async Task<ICommandResult?> CreatePermission(CreatePermissionRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Permission/v1/Create");
        return await this.PostAsync<CreatePermissionRequest>(uri, dto);
    }
    public async Task<ICommandResult?> UpdatePermission(UpdatePermissionRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Permission/v1/Update");
        return await this.PostAsync<UpdatePermissionRequest>(uri, dto);
    }
    public async Task<ICommandResult?> DeletePermission(DeletePermissionRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Permission/v1/Delete");
        return await this.PostAsync<DeletePermissionRequest>(uri, dto);
    }
    
    /// <summary>
    /// Takes no route value: the policy is fetched as one object rather than looked up by id.
    /// </summary>
    public async Task<PolicyResult> GetPolicy()
    {
        Uri uri = this.CreateRequestUri($"Policy/v1/Get");
        return await this.GetAsync<PolicyResult>(uri);
    }

    public async Task<List<ProfileListResult>> GetProfileList()
    {
        Uri uri = this.CreateRequestUri("Profile/v1/GetList");
        return await this.GetAsync<List<ProfileListResult>>(uri);
    }
    public async Task<ProfileResult?> GetProfile(int id)
    {
        Uri uri = this.CreateRequestUri($"Profile/v1/Get/{id}");
        return await this.GetAsync<ProfileResult>(uri);
    }
    public async Task<ICommandResult?> CreateProfile(CreateProfileRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Profile/v1/Create");
        return await this.PostAsync<CreateProfileRequest>(uri, dto);
    }
    public async Task<ICommandResult?> UpdateProfile(UpdateProfileRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Profile/v1/Update");
        return await this.PostAsync<UpdateProfileRequest>(uri, dto);
    }
    public async Task<ICommandResult?> DeleteProfile(DeleteProfileRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Profile/v1/Delete");
        return await this.PostAsync<DeleteProfileRequest>(uri, dto);
    }

    /// <summary>
    /// Returns access entries for one profile, while GetProfilePermissionList below returns a
    /// different result type and takes an extra flag.
    /// </summary>
    public async Task<List<PermissionAccessListResult>> GetProfilePermissionAccessList(int profileId)
    {
        Uri uri = this.CreateRequestUri($"ProfilePermission/v1/GetList/{profileId}");
        return await this.GetAsync<List<PermissionAccessListResult>>(uri);
    }

    public async Task<List<ProfilePermissionListResult>> GetProfilePermissionList(int profileId, bool includeTopLevel)
    {
        // A bool interpolates as True or False; for example, profileId 5 with includeTopLevel true
        // gives ProfilePermission/v1/GetPermissionList/5/True.
        Uri uri = this.CreateRequestUri($"ProfilePermission/v1/GetPermissionList/{profileId}/{includeTopLevel}");
        return await this.GetAsync<List<ProfilePermissionListResult>>(uri);
    }

    public async Task<ICommandResult?> UpdateProfilePermission(UpdateProfilePermissionsRequest dto)
    {
        Uri uri = this.CreateRequestUri($"ProfilePermission/v1/Update");
        return await this.PostAsync<UpdateProfilePermissionsRequest>(uri, dto);
    }

    /// <summary>
    /// The plain report is read into a string, while the Xls and Pdf variants are read into byte
    /// arrays, so each type argument must match the format its action returns.
    /// </summary>
    public async Task<string?> GetProfilePermissionsReport()
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetProfilePermissions");
        return await this.GetAsync<string>(uri);
    }
    public async Task<byte[]?> GetProfilePermissionsReportXls()
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetProfilePermissionsXls");
        return await this.GetAsync<byte[]>(uri);
    }
    public async Task<byte[]?> GetProfilePermissionsReportPdf()
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetProfilePermissionsPdf");
        return await this.GetAsync<byte[]>(uri);
    }
    /// <summary>
    /// The user reports use the same three-way split as the profile reports, with the user id as
    /// the last segment; for example, userId 42 gives Reports/v1/GetUserPermissions/42.
    /// </summary>
    public async Task<string?> GetUserPermissionsReport(int userId)
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetUserPermissions/{userId}");
        return await this.GetAsync<string>(uri);
    }
    public async Task<byte[]?> GetUserPermissionsReportXls(int userId)
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetUserPermissionsXls/{userId}");
        return await this.GetAsync<byte[]>(uri);
    }
    public async Task<byte[]?> GetUserPermissionsReportPdf(int userId)
    {
        Uri uri = this.CreateRequestUri($"Reports/v1/GetUserPermissionsPdf/{userId}");
        return await this.GetAsync<byte[]>(uri);
    }

    public async Task<List<RoleResult>> GetRoleList()
    {
        Uri uri = this.CreateRequestUri("Role/v1/GetList");
        return await this.GetAsync<List<RoleResult>>(uri);
    }

    /// <summary>
    /// Reads the roles for one user, while UpdateUserRoles below posts changes to the UpdateUser
    /// action of the same Role controller.
    /// </summary>
    public async Task<List<UserRoleListResult>> GetUserRoleList(int userId)
    {
        Uri uri = this.CreateRequestUri($"Role/v1/GetUserList/{userId}");
        return await this.GetAsync<List<UserRoleListResult>>(uri);
    }
    public async Task<ICommandResult?> UpdateUserRoles(UpdateUserRolesRequest dto)
    {
        Uri uri = this.CreateRequestUri($"Role/v1/UpdateUser");
        return await this.PostAsync<UpdateUserRolesRequest>(uri, dto);
    }

    public async Task<List<UserListResult>> GetUserList()
    {
        Uri uri = this.CreateRequestUri("User/v1/GetList");
        return await this.GetAsync<List<UserListResult>>(uri);
    }
    public async Task<List<UserListResult>> GetUserListForPhysical(int employerId)
    {
        // The Physical and Logical variants differ only in the action name; for example,
        // employerId 7 gives User/v1/GetListForPhysical/7 here and User/v1/GetListForLogical/7
        // below.
        Uri uri = this.CreateRequestUri($"User/v1/GetListForPhysical/{employerId}");
        return await this.GetAsync<List<UserListResult>>(uri);
    }
    public async Task<List<UserListResult>> GetUserListForLogical(int employerId)
    {
        Uri uri = this.CreateRequestUri($"User/v1/GetListForLogical/{employerId}");
        return await this.GetAsync<List<UserListResult>>(uri);
    }
    public async Task<List<UserListResult>> GetPrimaryHostUserList()
    {
        Uri uri = this.CreateRequestUri($"User/v1/GetPrimaryHostList");
        return await this.GetAsync<List<UserListResult>>(uri);
    }
    public async Task<List<UserListResult>> GetUserFilteredList(string filters)
    {
        // The filters text is appended without escaping, so the caller has to pass it already
        // shaped and encoded as the route expects.
        Uri uri = this.CreateRequestUri("User/v1/GetFilteredList/" + filters);
        return await this.GetAsync<List<UserListResult>>(uri);
    }
    public async Task<UserResult?> GetUser(int id)
    {
        Uri uri = this.CreateRequestUri($"User/v1/Get/{id}");
        return await this.GetAsync<UserResult>(uri);
    }
    /// <summary>
    /// Only this call forwards an explicit token; the other calls pass none. The username is encoded
    /// as one path segment.
    /// </summary>
    public async Task<UserResult?> GetUserByName(string username, string? token = null)
    {
        // For example, a name such as a/b becomes a%2Fb, so a slash in the name stays inside the
        // one segment.
        Uri uri = this.CreateRequestUri("User/v1/GetByName/" + Uri.EscapeDataString(username));
        return await this.GetAsync<UserResult>(uri, token);
    }
    public async Task<IsPrimaryHostUserResult?> GetIsPrimaryHostUser(int userId)
    {
        Uri uri = this.CreateRequestUri($"User/v1/GetIsPrimaryHostUser/{userId}");
        return await this.GetAsync<IsPrimaryHostUserResult>(uri);
    }
    public async Task<ICommandResult?> CreateUser(CreateUserRequest dto)
    {
        Uri uri = this.CreateRequestUri($"User/v1/Create");
        return await this.PostAsync<CreateUserRequest>(uri, dto);
    }
    public async Task<ICommandResult?> UpdateUser(UpdateUserRequest dto)
    {
        Uri uri = this.CreateRequestUri($"User/v1/Update");
        return await this.PostAsync<UpdateUserRequest>(uri, dto);
    }
    public async Task<ICommandResult?> DeleteUser(DeleteUserRequest dto)
    {
        Uri uri = this.CreateRequestUri($"User/v1/Delete");
        return await this.PostAsync<DeleteUserRequest>(uri, dto);
    }
    /// <summary>
    /// The reset goes through the same PostAsync call as the other writes and, like them, passes no
    /// token.
    /// </summary>
    public async Task<ICommandResult?> ResetUserPassword(ResetUserPasswordRequest dto)
    {
        Uri uri = this.CreateRequestUri($"User/v1/ResetPassword");
        return await this.PostAsync<ResetUserPasswordRequest>(uri, dto);
    }

    public async Task<List<UserEmployerListResult>> GetUserEmployerList(int userId)
    {
        Uri uri = this.CreateRequestUri($"UserEmployer/v1/GetList/{userId}");
        return await this.GetAsync<List<UserEmployerListResult>>(uri);
    }
    public async Task<ICommandResult?> CreateUserEmployer(CreateUserEmployerRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserEmployer/v1/Create");
        return await this.PostAsync<CreateUserEmployerRequest>(uri, dto);
    }
    /// <summary>
    /// EnsureAccess is a separate action on the same UserEmployer controller as Create and Delete,
    /// and it takes its own request type.
    /// </summary>
    public async Task<ICommandResult?> EnsureUserEmployerAccess(EnsureEmployerAccessRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserEmployer/v1/EnsureAccess");
        return await this.PostAsync<EnsureEmployerAccessRequest>(uri, dto);
    }
    public async Task<ICommandResult?> DeleteUserEmployer(DeleteUserEmployerRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserEmployer/v1/Delete");
        return await this.PostAsync<DeleteUserEmployerRequest>(uri, dto);
    }

    /// <summary>
    /// The import posts to its own UserImport controller rather than to the User controller used by
    /// CreateUser.
    /// </summary>
    public async Task<ICommandResult?> ImportUser(ImportUserRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserImport/v1/ImportUser");
        return await this.PostAsync<ImportUserRequest>(uri, dto);
    }

    public async Task<List<UserLocationListResult>> GetUserLocationList(int userId)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/GetList/{userId}");
        return await this.GetAsync<List<UserLocationListResult>>(uri);
    }

    public async Task<HasAllLocationAccessResult?> GetUserHasAllLocationAccess(int userId)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/GetHasAllAccess/{userId}");
        return await this.GetAsync<HasAllLocationAccessResult>(uri);
    }

    public async Task<UserLocationNoAccessListResult?> GetUserLocationNoAccessSearchList(int userId, int employerId, string? searchPhrase)
    {
        // A null searchPhrase becomes an empty last segment. For example, userId 3, employerId 7
        // and null give UserLocation/v1/GetNoAccessSearchList/3/7/, while a phrase containing a
        // space is sent with %20 in its place.
        Uri uri = this.CreateRequestUri($"UserLocation/v1/GetNoAccessSearchList/{userId}/{employerId}/{Uri.EscapeDataString(searchPhrase ?? "")}");
        return await this.GetAsync<UserLocationNoAccessListResult>(uri);
    }

    public async Task<List<UserLocationAccessTreeResult>> GetUserLocationAccessTree(int userId)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/GetAccessTree/{userId}");
        return await this.GetAsync<List<UserLocationAccessTreeResult>>(uri);
    }
    
    public async Task<ICommandResult?> UpdateUserLocation(UpdateUserLocationsRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/Update");
        return await this.PostAsync<UpdateUserLocationsRequest>(uri, dto);
    }
    /// <summary>
    /// Granting all locations and adding chosen ones are separate actions from Update, and each has
    /// its own request type.
    /// </summary>
    public async Task<ICommandResult?> AddUserLocationAllAccess(AddUserToAllLocationsRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/AddAllAccess");
        return await this.PostAsync<AddUserToAllLocationsRequest>(uri, dto);
    }
    public async Task<ICommandResult?> AddUserLocations(AddUserLocationsRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserLocation/v1/AddLocations");
        return await this.PostAsync<AddUserLocationsRequest>(uri, dto);
    }

    public async Task<List<PermissionAccessListResult>> GetUserPermissionTree(int userId)
    {
        Uri uri = this.CreateRequestUri($"UserPermission/v1/GetUserTree/{userId}");
        return await this.GetAsync<List<PermissionAccessListResult>>(uri);
    }
    public async Task<List<PermissionAccessListResult>> GetParentUserPermissionTree(int userId, int parentUserId)
    {
        // Both ids go into the route in argument order; for example, userId 3 and parentUserId 9
        // give UserPermission/v1/GetParentUserTree/3/9, so swapping the arguments asks for a
        // different pair.
        Uri uri = this.CreateRequestUri($"UserPermission/v1/GetParentUserTree/{userId}/{parentUserId}");
        return await this.GetAsync<List<PermissionAccessListResult>>(uri);
    }
    /// <summary>
    /// Writes go to the Update action of the same UserPermission controller that serves both tree
    /// reads.
    /// </summary>
    public async Task<ICommandResult?> UpdateUserPermissions(UpdateUserPermissionsRequest dto)
    {
        Uri uri = this.CreateRequestUri($"UserPermission/v1/Update");
        return await this.PostAsync<UpdateUserPermissionsRequest>(uri, dto);
    }
}
