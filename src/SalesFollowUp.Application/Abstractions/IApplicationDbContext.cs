using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Application.Abstractions;

/// <summary>
/// The application's view of the database. The application layer depends on
/// this abstraction rather than on a concrete context.
/// </summary>
public interface IApplicationDbContext
{
    /// <summary>
    /// Every set is exposed directly, so callers compose their own queries.
    /// </summary>
    DbSet<Lead> Leads { get; }

    DbSet<FollowUpActivity> FollowUpActivities { get; }

    DbSet<FollowUpHistory> FollowUpHistories { get; }

    DbSet<NotificationLog> NotificationLogs { get; }

    DbSet<ApplicationUser> Users { get; }

    /// <summary>
    /// Changes made through the sets above stay pending until this is called; the result is the
    /// number of rows written.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
}
