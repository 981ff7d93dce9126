using System.Linq.Expressions;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Common;

/// <summary>
/// Shared entity-to-DTO projections, written as expressions so EF Core translates them to SQL.
/// </summary>
public static class Projections
{
    /// <summary>A follow-up row; it is overdue when still pending and scheduled before <paramref name="now"/>.</summary>
    public static Expression<Func<FollowUpActivity, FollowUpItemDto>> FollowUpItem(DateTime now) =>
        a => new FollowUpItemDto(
            a.Id,
            a.LeadId,
            a.Lead.CustomerName,
            a.Lead.Company,
            a.Lead.Status,
            a.ScheduledAt,
            a.Method,
            a.Priority,
            a.Status,
            a.Notes,
            a.Lead.AssignedTo != null ? a.Lead.AssignedTo.FullName : "",
            a.Status == FollowUpStatus.Pending && a.ScheduledAt < now);

    public static readonly Expression<Func<FollowUpHistory, HistoryItemDto>> HistoryItem =
        h => new HistoryItemDto(
            h.Id,
            h.LeadId,
            h.Lead.CustomerName,
            h.Lead.Company,
            h.InteractionDate,
            h.Method,
            h.DiscussionNotes,
            h.CustomerResponse,
            h.StatusBefore,
            h.StatusAfter,
            h.RecordedBy != null ? h.RecordedBy.FullName : "");
}
