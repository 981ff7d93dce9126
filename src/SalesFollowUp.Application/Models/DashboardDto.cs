/*
 * Read-only snapshot for the dashboard, holding summary counts, three follow-up lists, recent
 * history and a lead count per status. Properties are init-only, and collections default to empty,
 * so an unset list or dictionary is empty rather than null.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public sealed class DashboardDto
{
    public int TotalActiveLeads { get; init; }
    public int DueTodayCount { get; init; }
    public int OverdueCount { get; init; }
    public int CompletedThisWeek { get; init; }
    public int WonCount { get; init; }
    public int LostCount { get; init; }
    public IReadOnlyList<FollowUpItemDto> DueToday { get; init; } = Array.Empty<FollowUpItemDto>();
    public IReadOnlyList<FollowUpItemDto> Overdue { get; init; } = Array.Empty<FollowUpItemDto>();
    public IReadOnlyList<FollowUpItemDto> Upcoming { get; init; } = Array.Empty<FollowUpItemDto>();
    public IReadOnlyList<HistoryItemDto> RecentActivity { get; init; } = Array.Empty<HistoryItemDto>();
    public IReadOnlyDictionary<LeadStatus, int> LeadsByStatus { get; init; } = new Dictionary<LeadStatus, int>();
}
