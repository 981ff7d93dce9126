/*
 * Builds the dashboard summary for the current user from pending follow-up activities, follow-up
 * histories and leads. Each query starts from the context without change tracking and is narrowed
 * by VisibleTo for the current user. All time windows come from one clock reading, and the counts
 * and lists are gathered into one DashboardDto.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Services;

public class DashboardService : IDashboardService
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentUserService _user;
    private readonly IClock _clock;

    public DashboardService(IApplicationDbContext db, ICurrentUserService user, IClock clock)
    {
        _db = db;
        _user = user;
        _clock = clock;
    }

    public async Task<DashboardDto> GetDashboardAsync(CancellationToken ct = default)
    {
        // Read once so every window and the item projection use the same instant.
        var now = _clock.Now;
        var today = now.Date;
        var tomorrow = today.AddDays(1);
        var weekStart = DateRanges.StartOfWeek(now);
        var weekEnd = weekStart.AddDays(7);

        // This only composes the pending-only query; each await below runs its own database query
        // on it.
        var activities = _db.FollowUpActivities.AsNoTracking().VisibleTo(_user)
            .Where(a => a.Status == FollowUpStatus.Pending);
        var items = Projections.FollowUpItem(now);

        // This covers the whole calendar day, so an activity due at 09:00 when now is 14:00 also
        // appears among the overdue results.
        var dueToday = await activities.Where(a => a.ScheduledAt >= today && a.ScheduledAt < tomorrow)
            .OrderBy(a => a.ScheduledAt).Select(items).ToListAsync(ct);

        // This is counted separately because the overdue list holds only the 15 oldest, so the
        // count can exceed the list length.
        var overdueCount = await activities.Where(a => a.ScheduledAt < now).CountAsync(ct);
        var overdue = await activities.Where(a => a.ScheduledAt < now)
            .OrderBy(a => a.ScheduledAt).Take(15).Select(items).ToListAsync(ct);

        var upcoming = await activities.Where(a => a.ScheduledAt >= tomorrow)
            .OrderBy(a => a.ScheduledAt).Take(10).Select(items).ToListAsync(ct);

        var completedThisWeek = await _db.FollowUpHistories.AsNoTracking().VisibleTo(_user)
            .Where(h => h.InteractionDate >= weekStart && h.InteractionDate < weekEnd)
            .CountAsync(ct);

        var recent = await _db.FollowUpHistories.AsNoTracking().VisibleTo(_user)
            .OrderByDescending(h => h.InteractionDate).Take(6)
            .Select(Projections.HistoryItem).ToListAsync(ct);

        var byStatus = await _db.Leads.AsNoTracking().VisibleTo(_user)
            .GroupBy(l => l.Status)
            .Select(g => new { Status = g.Key, Count = g.Count() })
            .ToDictionaryAsync(x => x.Status, x => x.Count, ct);

        // Statuses with no leads get zero so every LeadStatus key exists; the Closed and Lost
        // indexer lookups below rely on that.
        var all = Enum.GetValues<LeadStatus>().ToDictionary(s => s, s => byStatus.GetValueOrDefault(s, 0));

        // Closed leads are reported as won, and active leads are those neither Closed nor Lost.
        return new DashboardDto
        {
            TotalActiveLeads = all.Where(kv => kv.Key != LeadStatus.Closed && kv.Key != LeadStatus.Lost).Sum(kv => kv.Value),
            DueTodayCount = dueToday.Count,
            OverdueCount = overdueCount,
            CompletedThisWeek = completedThisWeek,
            WonCount = all[LeadStatus.Closed],
            LostCount = all[LeadStatus.Lost],
            DueToday = dueToday,
            Overdue = overdue,
            Upcoming = upcoming,
            RecentActivity = recent,
            LeadsByStatus = all
        };
    }
}
