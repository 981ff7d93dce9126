/*
 * Limits lead, activity and history queries to rows whose lead is assigned to the current user,
 * and leaves them unfiltered for admins. Each filter is added as a Where on the IQueryable, so
 * callers can keep adding query operators before it runs.
 */
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Application.Common;

/// <summary>
/// Restricts queries to records assigned to the current user.
/// Admins see everything.
/// </summary>
internal static class QueryScopeExtensions
{
    public static IQueryable<Lead> VisibleTo(this IQueryable<Lead> leads, ICurrentUserService user) =>
        user.IsAdmin ? leads : leads.Where(l => l.AssignedToUserId == user.UserId);

    /// <summary>
    /// Activities have no assignee of their own, so the filter goes through the Lead navigation to
    /// the lead's assignee.
    /// </summary>
    public static IQueryable<FollowUpActivity> VisibleTo(this IQueryable<FollowUpActivity> activities, ICurrentUserService user) =>
        user.IsAdmin ? activities : activities.Where(a => a.Lead.AssignedToUserId == user.UserId);

    public static IQueryable<FollowUpHistory> VisibleTo(this IQueryable<FollowUpHistory> history, ICurrentUserService user) =>
        user.IsAdmin ? history : history.Where(h => h.Lead.AssignedToUserId == user.UserId);
}
