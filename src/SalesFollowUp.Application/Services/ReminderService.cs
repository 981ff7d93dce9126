using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Services;

public class ReminderService : IReminderService
{
    /// <summary>
    /// Upper bound for the SQL prefilter. A ReminderMinutesBefore value above this would never be
    /// reached, because the row is not loaded until it is at most 24h ahead.
    /// </summary>
    private const int MaxReminderWindowMinutes = 24 * 60;
    private const int LateReminderGraceMinutes = 60;        // give up after 1h late

    private readonly IApplicationDbContext _db;
    private readonly IEmailService _email;
    private readonly IReminderEmailComposer _composer;
    private readonly IClock _clock;
    private readonly ReminderOptions _options;
    private readonly ILogger<ReminderService> _logger;

    public ReminderService(
        IApplicationDbContext db,
        IEmailService email,
        IReminderEmailComposer composer,
        IClock clock,
        IOptions<ReminderOptions> options,
        ILogger<ReminderService> logger)
    {
        _db = db;
        _email = email;
        _composer = composer;
        _clock = clock;
        _options = options.Value;
        _logger = logger;
    }

    public async Task<int> SendDueRemindersAsync(CancellationToken ct = default)
    {
        var now = _clock.Now;

        // The simplest way to ask "is the reminder time inside [now, now + 24h]?" given that
        // reminder time is per-user: walk the unsent rows from now-1h ahead and filter in memory.
        var candidates = (await _db.FollowUpActivities
                .Include(a => a.Lead).ThenInclude(l => l.AssignedTo)
                .Where(a =>
                    a.Status == FollowUpStatus.Pending &&
                    a.ReminderSentAt == null &&
                    a.ScheduledAt <= now.AddMinutes(MaxReminderWindowMinutes) &&
                    a.ScheduledAt > now.AddMinutes(-LateReminderGraceMinutes) &&
                    a.Lead.AssignedTo != null &&
                    a.Lead.AssignedTo.IsActive &&
                    a.Lead.AssignedTo.EmailRemindersEnabled &&
                    a.Lead.AssignedTo.Email != null)
                .ToListAsync(ct))
            .Where(a => a.ScheduledAt.AddMinutes(-a.Lead.AssignedTo.ReminderMinutesBefore) <= now)
            .ToList();

        // Candidates are rows whose per-user lead time has been reached but which are at most 1h
        // past their scheduled time. Example: ReminderMinutesBefore = 30, ScheduledAt 14:00,
        // reminder is due from 13:30, and the row drops out after 15:00 even if it was never sent.
        if (candidates.Count == 0) return 0;

        var dueIds = candidates.Select(a => a.Id).ToList();
        // Only failed reminder sends are counted, so the MaxAttemptsPerFollowUp cap applies to
        // failures. A successful send sets ReminderSentAt, which keeps the row out of later
        // queries anyway.
        var attemptsByActivity = await _db.NotificationLogs
                .Where(n => n.Type == NotificationType.FollowUpReminder
                         && !n.Success
                         && n.FollowUpActivityId != null
                         && dueIds.Contains(n.FollowUpActivityId.Value))
                .GroupBy(n => n.FollowUpActivityId!.Value)
                .Select(g => new { Id = g.Key, Count = g.Count() })
                .ToDictionaryAsync(x => x.Id, x => x.Count, ct);

        int sent = 0;
        foreach (var fu in candidates)
        {
            var attempts = attemptsByActivity.GetValueOrDefault(fu.Id);
            // When a follow-up has used up its failed attempts, it is skipped without a new log
            // row. It stays unsent until it falls out of the grace window.
            if (attempts >= _options.MaxAttemptsPerFollowUp) continue;

            var assignee = fu.Lead!.AssignedTo!;
            var message = _composer.ComposeReminder(fu, assignee.FullName);
            var ok = await TrySendAsync(message, NotificationType.FollowUpReminder, assignee.Id, fu.Id, ct);

            if (ok)
            {
                fu.ReminderSentAt = now;
                sent += 1;
            }

            // Saving after each send persists the NotificationLog and ReminderSentAt together. If
            // a later send throws a cancellation, reminders already sent are not emailed again on
            // the next run.
            await _db.SaveChangesAsync(ct);
        }

        return sent;
    }

    public async Task<int> SendDailyDigestsAsync(CancellationToken ct = default)
    {
        var now = _clock.Now;
        var today = now.Date;
        var tomorrow = today.AddDays(1);

        // Pull only users who are eligible *now*: enabled, not yet sent today, and the user's own
        // configured hour has been reached. Pushing the (hour, last-sent) comparison into SQL keeps
        // the loop small and means we don't have to load anyone else's data.
        var users = await _db.Users
            .Where(u => u.IsActive
                     && u.DailyDigestEnabled
                     && u.Email != null
                     && u.DailyDigestHour <= now.Hour
                     && (u.LastDigestSentOn == null || u.LastDigestSentOn < today))
            .ToListAsync(ct);

        int attempted = 0;
        foreach (var user in users)
        {
            var items = await _db.FollowUpActivities
                .AsNoTracking()
                .Where(a => a.Lead.AssignedToUserId == user.Id
                         && a.Status == FollowUpStatus.Pending
                         && a.ScheduledAt < tomorrow)   // overdue + today
                .OrderBy(a => a.ScheduledAt)
                .Select(Projections.FollowUpItem(now))
                .ToListAsync(ct);

            // Mark as done even when there's nothing to report — we don't want the loop to retry
            // every tick for users with an empty pipeline.
            user.LastDigestSentOn = today;

            if (items.Count > 0)
            {
                // The split uses midnight of the clock's date. Items before today are overdue, and
                // items from today until before tomorrow are today's.
                var overdue = items.Where(i => i.ScheduledAt < today).ToList();
                var todays = items.Where(i => i.ScheduledAt >= today).ToList();
                var message = _composer.ComposeDigest(user.Email!, user.FullName, todays, overdue);

                // This counts digests attempted, not delivered. Users with no items are marked as
                // done but not counted.
                attempted += 1;
                await TrySendAsync(message, NotificationType.DailyDigest, user.Id,
                    activityId: null, ct);
            }

            await _db.SaveChangesAsync(ct);
        }

        return attempted;
    }

    public async Task<bool> SendTestEmailAsync(string userId, CancellationToken ct = default)
    {
        var user = await _db.Users.FirstOrDefaultAsync(u => u.Id == userId, ct)
            ?? throw new NotFoundException("User", userId);

        // A user with no usable address gets no log row and no save. The caller gets false, the
        // same result as a failed send.
        if (string.IsNullOrWhiteSpace(user.Email)) return false;

        var message = _composer.ComposeTest(user.Email!, user.FullName);
        var ok = await TrySendAsync(message, NotificationType.TestEmail, user.Id, activityId: null, ct);
        await _db.SaveChangesAsync(ct);
        return ok;
    }

    /// <summary>
    /// Sends an email and records the outcome on a new NotificationLog row. Returns true on success.
    /// SMTP failures are caught and logged here — the caller decides what to do with the bool.
    /// </summary>
    private async Task<bool> TrySendAsync(
        EmailMessage message,
        NotificationType type,
        string? userId,
        int? activityId,
        CancellationToken ct)
    {
        // SentAt records the attempt time, taken from the clock on each call. It may differ
        // slightly from the caller's `now`.
        var log = new NotificationLog
        {
            UserId = userId,
            FollowUpActivityId = activityId,
            Type = type,
            Recipient = message.To,
            Subject = message.Subject,
            SentAt = _clock.Now,
        };

        try
        {
            await _email.SendAsync(message, ct);
            log.Success = true;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogWarning(ex, "Failed to send {Type} email to {Recipient}", type, message.To);
            log.Success = false;
            // The error text is truncated to at most 1000 characters before storing.
            log.ErrorMessage = ex.Message.Length > 1000 ? ex.Message[..1000] : ex.Message;
        }

        // The row is only added to the context. It is written by the caller's SaveChangesAsync, so
        // callers must save after calling this.
        _db.NotificationLogs.Add(log);
        return log.Success;
    }
}
