/*
 * Declares per-user reminder settings reads and writes keyed by a user id string, plus paged
 * notification log retrieval.
 */
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Interfaces;

/// <summary>A user's own reminder preferences and delivery history.</summary>
public interface IReminderSettingsService
{
    Task<ReminderSettingsInput> GetAsync(string userId, CancellationToken ct = default);

    Task UpdateAsync(string userId, ReminderSettingsInput input, CancellationToken ct = default);

    /// <summary>
    /// Here userId is nullable, unlike in the other two members, and pageSize defaults to 20.
    /// </summary>
    Task<PagedResult<NotificationLogDto>> GetLogsAsync(
        string? userId, int page, int pageSize = 20, CancellationToken ct = default);
}
