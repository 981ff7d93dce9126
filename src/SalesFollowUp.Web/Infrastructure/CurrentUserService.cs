/*
 * Reads the signed-in user's id and Admin role membership from the claims of the current HTTP
 * request. Outside a request, UserId is null and IsAdmin is false.
 */
using System.Security.Claims;
using SalesFollowUp.Application.Abstractions;

namespace SalesFollowUp.Web.Infrastructure;

/// <summary>The signed-in user of the current request.</summary>
public class CurrentUserService : ICurrentUserService
{
    private readonly IHttpContextAccessor _http;

    public CurrentUserService(IHttpContextAccessor http) { _http = http; }

    public string? UserId => _http.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);

    public bool IsAdmin => _http.HttpContext?.User.IsInRole("Admin") ?? false;
}
