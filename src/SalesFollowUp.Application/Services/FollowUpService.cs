/*
 * Manages follow-up activities for leads: reading, scheduling, editing, cancelling and completing
 * them through the database context, with times taken from the injected clock. Every query is
 * filtered by VisibleTo for the current user, and a lookup that finds nothing throws
 * NotFoundException. Editing, cancelling and completing all load through FindPendingAsync, so only
 * Pending activities can change. Completion takes two calls: PrepareCompletionAsync builds
 * defaulted input from the activity and lead, then CompleteAsync records history, updates the lead
 * and schedules the next activity in one save.
 */
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace SalesFollowUp.Application.Services;

public class FollowUpService : IFollowUpService
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentUserService _user;
    private readonly IClock _clock;

    public FollowUpService(IApplicationDbContext db, ICurrentUserService user, IClock clock)
    {
        _db = db;
        _user = user;
        _clock = clock;
    }

    public async Task<FollowUpItemDto> GetAsync(int id, CancellationToken ct = default)
    {
        // Read-only, so no tracking; a missing or invisible id throws rather than returning null.
        return await _db.FollowUpActivities.AsNoTracking().VisibleTo(_user)
            .Where(a => a.Id == id)
            .Select(Projections.FollowUpItem(_clock.Now))
            .FirstOrDefaultAsync(ct)
            ?? throw new NotFoundException("FollowUpActivity", id);
    }

    public async Task<FollowUpInput> GetForEditAsync(int id, CancellationToken ct = default)
    {
        // Completed or cancelled activities throw NotFoundException just like missing ones, so
        // only pending ones can be edited.
        var a = await FindPendingAsync(id, ct);
        return new FollowUpInput
        {
            LeadId = a.LeadId,
            ScheduledAt = a.ScheduledAt,
            Method = a.Method,
            Priority = a.Priority,
            Notes = a.Notes
        };
    }

    public async Task<int> ScheduleAsync(FollowUpInput input, CancellationToken ct = default)
    {
        // Checks the lead before inserting, so an activity can't be attached to a lead the current
        // user can't see.
        await EnsureLeadVisibleAsync(input.LeadId, ct);

        var activity = new FollowUpActivity
        {
            LeadId = input.LeadId,
            ScheduledAt = input.ScheduledAt!.Value,
            Method = input.Method,
            Priority = input.Priority,
            Notes = input.Notes,
            CreatedByUserId = _user.UserId,
            CreatedAt = _clock.Now
        };
        _db.FollowUpActivities.Add(activity);
        await _db.SaveChangesAsync(ct);

        // The Id is filled in by SaveChangesAsync, so it can only be read after the save.
        return activity.Id;
    }

    public async Task UpdateAsync(int id, FollowUpInput input, CancellationToken ct = default)
    {
        var activity = await FindPendingAsync(id, ct);

        // An unchanged time keeps ReminderSentAt, so the same slot is not reminded twice.
        if (activity.ScheduledAt != input.ScheduledAt)
            activity.ReminderSentAt = null; // new time → allow reminding again

        activity.ScheduledAt = input.ScheduledAt!.Value;
        activity.Method = input.Method;
        activity.Priority = input.Priority;
        activity.Notes = input.Notes;
        await _db.SaveChangesAsync(ct);
    }

    public async Task CancelAsync(int id, CancellationToken ct = default)
    {
        var activity = await FindPendingAsync(id, ct);
        // Cancelling only changes the status, so the row stays; GetForRangeAsync then leaves it
        // out.
        activity.Status = FollowUpStatus.Cancelled;
        await _db.SaveChangesAsync(ct);
    }

    public async Task<CompleteFollowUpInput> PrepareCompletionAsync(int? activityId, int? leadId, CancellationToken ct = default)
    {
        // Seconds are zeroed for the default, e.g. 14:37:52 becomes 14:37:00.
        var input = new CompleteFollowUpInput { InteractionDate = TrimSeconds(_clock.Now) };

        if (activityId is { } aid)
        {
            var activity = await FindPendingAsync(aid, ct);
            input.FollowUpActivityId = activity.Id;
            input.Method = activity.Method;
            input.NextMethod = activity.Method;
            input.NextPriority = activity.Priority;
            // The activity's own lead replaces any leadId passed in, so the two can't disagree.
            leadId = activity.LeadId;
        }

        if (leadId is { } lid)
        {
            var lead = await _db.Leads.AsNoTracking().VisibleTo(_user)
                .FirstOrDefaultAsync(l => l.Id == lid, ct)
                ?? throw new NotFoundException("Lead", lid);
            input.LeadId = lead.Id;
            // A New lead is suggested to move to Contacted; any other status is kept as it is.
            input.NewStatus = lead.Status == LeadStatus.New ? LeadStatus.Contacted : lead.Status;
        }

        input.ScheduleNext = input.NewStatus is not (LeadStatus.Closed or LeadStatus.Lost);
        // Defaults to the next weekday at 10:00, e.g. on a Friday it suggests Monday 10:00.
        input.NextScheduledAt = NextBusinessDay(_clock.Now);
        return input;
    }

    public async Task<int> CompleteAsync(CompleteFollowUpInput input, CancellationToken ct = default)
    {
        var now = _clock.Now;

        // The lead is tracked because its status is changed and saved below.
        var lead = await _db.Leads.VisibleTo(_user).FirstOrDefaultAsync(l => l.Id == input.LeadId, ct)
            ?? throw new NotFoundException("Lead", input.LeadId);

        FollowUpActivity? completed = null;
        if (input.FollowUpActivityId is { } aid)
        {
            completed = await FindPendingAsync(aid, ct);
            // An activity from another lead is reported as not found instead of being completed
            // against the wrong lead.
            if (completed.LeadId != lead.Id)
                throw new NotFoundException("FollowUpActivity", input.FollowUpActivityId);
            completed.Status = FollowUpStatus.Completed;
            completed.CompletedAt = now;
        }

        var history = new FollowUpHistory
        {
            LeadId = lead.Id,
            FollowUpActivity = completed,
            InteractionDate = input.InteractionDate!.Value,
            Method = input.Method,
            DiscussionNotes = input.DiscussionNotes.Trim(),
            CustomerResponse = input.CustomerResponse?.Trim(),
            StatusBefore = lead.Status,
            StatusAfter = input.NewStatus,
            RecordedByUserId = _user.UserId,
            CreatedAt = now
        };
        _db.FollowUpHistories.Add(history);

        lead.Status = input.NewStatus;
        lead.UpdatedAt = now;

        // IsClosed is checked after the new status has been assigned.
        if (lead.IsClosed)
        {
            // A closed lead with a stale pending schedule would haunt the calendar, dashboard and overdue list.
            var stale = await _db.FollowUpActivities
                .Where(a => a.LeadId == lead.Id && a.Status == FollowUpStatus.Pending && a.Id != input.FollowUpActivityId)
                .ToListAsync(ct);
            foreach (var a in stale)
                a.Status = FollowUpStatus.Cancelled;
        }

        if (input.ScheduleNext)
        {
            // If ScheduleNext is set but no time is given, no activity is created.
            if (input.NextScheduledAt is { } next)
            {
                _db.FollowUpActivities.Add(new FollowUpActivity
                {
                    LeadId = lead.Id,
                    ScheduledAt = next,
                    Method = input.NextMethod,
                    Priority = input.NextPriority,
                    Notes = input.NextNotes,
                    CreatedByUserId = _user.UserId,
                    CreatedAt = now
                });
            }
        }

        // One save commits the history row, the lead change, the cancellations and the new
        // activity together.
        await _db.SaveChangesAsync(ct);

        // The history Id is only filled in after the save above.
        return history.Id;
    }

    public async Task<IReadOnlyList<FollowUpItemDto>> GetForRangeAsync(DateTime start, DateTime end, CancellationToken ct = default)
    {
        // The range is half-open, so an activity scheduled exactly at end falls into the next
        // range; completed activities are still included.
        return await _db.FollowUpActivities.AsNoTracking().VisibleTo(_user)
            .Where(a => a.Status != FollowUpStatus.Cancelled && a.ScheduledAt >= start && a.ScheduledAt < end)
            .OrderBy(a => a.ScheduledAt)
            .Select(Projections.FollowUpItem(_clock.Now))
            .ToListAsync(ct);
    }

    private async Task<FollowUpActivity> FindPendingAsync(int id, CancellationToken ct)
    {
        // Tracked so that callers can change the activity and save it.
        return await _db.FollowUpActivities.VisibleTo(_user)
            .FirstOrDefaultAsync(a => a.Id == id && a.Status == FollowUpStatus.Pending, ct)
            ?? throw new NotFoundException("FollowUpActivity", id);
    }

    private async Task EnsureLeadVisibleAsync(int leadId, CancellationToken ct)
    {
        // AnyAsync checks existence without loading the lead.
        if (!await _db.Leads.VisibleTo(_user).AnyAsync(l => l.Id == leadId, ct))
            throw new NotFoundException("Lead", leadId);
    }

    /// <summary>
    /// Drops seconds and sub-second parts but keeps the Kind.
    /// </summary>
    private static DateTime TrimSeconds(DateTime value) => new(value.Year, value.Month, value.Day, value.Hour, value.Minute, 0, value.Kind);

    /// <summary>The next weekday at 10:00, used as the default for rescheduling.</summary>
    public static DateTime NextBusinessDay(DateTime from)
    {
        // Always starts from the following day, so a Monday-morning input gives Tuesday 10:00;
        // only weekends are skipped, and a Saturday input gives Monday.
        var day = from.Date.AddDays(1);
        while (day.DayOfWeek is DayOfWeek.Saturday or DayOfWeek.Sunday)
            day = day.AddDays(1);
        return day.AddHours(10);
    }
}
