/*
 * Builds a throwaway SQLite database for tests, with the real migration applied and fixed users,
 * clock and helpers for seeding rows. One open in-memory connection holds the data, and every
 * context from New() shares it, so rows saved through one context are seen by the next. Add, Lead
 * and Activity each save through their own short-lived context.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Infrastructure.Persistence;

namespace SalesFollowUp.Tests;

public sealed record TestUser(string? UserId, bool IsAdmin = false) : ICurrentUserService;

public sealed record FixedClock(DateTime Now) : IClock;

/// <summary>An in-memory SQLite database with the real migration applied and three users: m1, m2 and admin.</summary>
public sealed class TestDb : IDisposable
{
    /// <summary>Wednesday 16 December 2026, 12:00.</summary>
    public static readonly DateTime Noon = new(2026, 12, 16, 12, 0, 0);
    public static readonly TestUser M1 = new("m1"), M2 = new("m2"), Admin = new("admin", true);

    /// <summary>
    /// An in-memory SQLite database lives only while its connection stays open, so this one
    /// connection is kept for the object's whole life.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");

    public TestDb()
    {
        // The connection is opened before the first context so that Migrate and the seeding write
        // into the same in-memory database that later contexts read.
        _connection.Open();
        using var db = New();
        db.Database.Migrate();
        foreach (var id in new[] { "m1", "m2", "admin" })
            db.Users.Add(new ApplicationUser { Id = id, UserName = id, Email = id + "@example.com", FullName = "User " + id });
        db.SaveChanges();
    }

    public ApplicationDbContext New() =>
        new(new DbContextOptionsBuilder<ApplicationDbContext>().UseSqlite(_connection).Options);

    /// <summary>
    /// Saves through a fresh context and returns the same instance, whose generated key EF fills in
    /// on SaveChanges, so a returned lead's Id can be passed straight to Activity.
    /// </summary>
    public T Add<T>(T entity) where T : class
    {
        using var db = New();
        db.Add(entity);
        db.SaveChanges();
        return entity;
    }

    /// <summary>
    /// When no creation time is given, the lead is stamped with Noon, keeping date-based results
    /// deterministic.
    /// </summary>
    public Lead Lead(string name, string? owner, Domain.Enums.LeadStatus status = default, DateTime? created = null) =>
        Add(new Lead { CustomerName = name, AssignedToUserId = owner, Status = status, CreatedAt = created ?? Noon });

    public FollowUpActivity Activity(int leadId, DateTime at, Domain.Enums.FollowUpStatus status = default) =>
        Add(new FollowUpActivity { LeadId = leadId, ScheduledAt = at, Status = status, CreatedAt = Noon });

    /// <summary>
    /// Closing the connection drops the in-memory database, so nothing carries over between tests.
    /// </summary>
    public void Dispose() => _connection.Dispose();
}
