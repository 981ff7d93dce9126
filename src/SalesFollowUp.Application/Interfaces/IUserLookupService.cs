using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>
/// Read-only lookups over the application's user accounts.
/// </summary>
public interface IUserLookupService
{
    /// <summary>Users that work can be assigned to.</summary>
    Task<IReadOnlyList<LookupItem>> GetAssignableUsersAsync(CancellationToken ct = default);
}
