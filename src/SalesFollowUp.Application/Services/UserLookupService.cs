/*
 * Supplies the users who can be picked for assignment: only active users, sorted by full name and
 * reduced to id and name LookupItem pairs, read without change tracking.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Services;

public class UserLookupService : IUserLookupService
{
    private readonly IApplicationDbContext _db;

    public UserLookupService(IApplicationDbContext db) { _db = db; }

    public async Task<IReadOnlyList<LookupItem>> GetAssignableUsersAsync(CancellationToken ct = default)
    {
        return await _db.Users.AsNoTracking()
            .Where(u => u.IsActive)
            .OrderBy(u => u.FullName)
            .Select(u => new LookupItem(u.Id, u.FullName))
            .ToListAsync(ct);
    }
}
