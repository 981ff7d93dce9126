/*
 * Reads and saves a user's reminder preferences and pages through notification logs using the
 * application database context. GetAsync and UpdateAsync map the same four user fields to and from
 * ReminderSettingsInput. Both throw NotFoundException when no user has the given id.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Services;

public class ReminderSettingsService : IReminderSettingsService
{
    private readonly IApplicationDbContext _db;

    public ReminderSettingsService(IApplicationDbContext db) { _db = db; }

    public async Task<ReminderSettingsInput> GetAsync(string userId, CancellationToken ct = default)
    {
        // Uses AsNoTracking because the entity is only read and copied into the input model.
        var u = await _db.Users.AsNoTracking().FirstOrDefaultAsync(x => x.Id == userId, ct)
            ?? throw new NotFoundException("User", userId);
        return new ReminderSettingsInput
        {
            EmailRemindersEnabled = u.EmailRemindersEnabled,
            ReminderMinutesBefore = u.ReminderMinutesBefore,
            DailyDigestEnabled = u.DailyDigestEnabled,
            DailyDigestHour = u.DailyDigestHour
        };
    }

    public async Task UpdateAsync(string userId, ReminderSettingsInput input, CancellationToken ct = default)
    {
        // Loaded with tracking, unlike GetAsync, so SaveChangesAsync detects the assignments below
        // and writes them.
        var u = await _db.Users.FirstOrDefaultAsync(x => x.Id == userId, ct)
            ?? throw new NotFoundException("User", userId);

        u.EmailRemindersEnabled = input.EmailRemindersEnabled;
        u.ReminderMinutesBefore = input.ReminderMinutesBefore;
        u.DailyDigestEnabled = input.DailyDigestEnabled;
        u.DailyDigestHour = input.DailyDigestHour;
        await _db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// A null userId returns logs for all users; otherwise only that user's logs are returned.
    /// </summary>
    public async Task<PagedResult<NotificationLogDto>> GetLogsAsync(string? userId, int page, int pageSize = 20,
        CancellationToken ct = default)
    {
        IQueryable<Domain.Entities.NotificationLog> query = _db.NotificationLogs.AsNoTracking();
        if (userId != null) query = query.Where(n => n.UserId == userId);

        // Page 0 or below is treated as the first page. For example, page 3 with size 20 skips 40
        // rows and takes 20, newest first. The total is counted on the filtered query before
        // paging.
        page = Math.Max(1, page);
        var total = await query.CountAsync(ct);
        var items = await query
            .OrderByDescending(n => n.SentAt)
            .Skip((page - 1) * pageSize).Take(pageSize)
            .Select(n => new NotificationLogDto(n.Id, n.Type, n.Recipient, n.Subject, n.Success, n.ErrorMessage, n.SentAt, n.FollowUpActivityId))
            .ToListAsync(ct);
        return new PagedResult<NotificationLogDto> { Items = items, Page = page, PageSize = pageSize, TotalCount = total };
    }
}
