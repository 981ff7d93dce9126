/*
 * Reads, creates, edits and deletes sales leads for the current user, scoping every lead query
 * through VisibleTo with that user. Reads use untracked queries projected straight into DTOs,
 * while writes load the tracked entity through FindTrackedAsync, change it and save it. Apply
 * copies the shared input fields, and each write method then decides assignment and timestamps
 * itself. Admin status controls who may set or filter by the assigned user, and the injected clock
 * supplies every timestamp and the "now" given to follow-up projections.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Services;

public class LeadService : ILeadService
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentUserService _user;
    private readonly IClock _clock;

    public LeadService(IApplicationDbContext db, ICurrentUserService user, IClock clock)
    {
        _db = db;
        _user = user;
        _clock = clock;
    }

    public async Task<PagedResult<LeadListItemDto>> GetLeadsAsync(LeadFilter filter, CancellationToken ct = default)
    {
        // The visibility scope is applied first, so every later filter only narrows the leads this
        // user may see.
        var query = _db.Leads.AsNoTracking().VisibleTo(_user);

        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            // The search term is trimmed and matched as a substring of any of four fields; the
            // null checks keep optional columns from excluding a lead.
            var term = filter.Search.Trim();
            query = query.Where(l => l.CustomerName.Contains(term)
                                     || (l.Company != null && l.Company.Contains(term))
                                     || (l.Email != null && l.Email.Contains(term))
                                     || (l.Phone != null && l.Phone.Contains(term)));
        }

        // A null status means no status filter.
        if (filter.Status != null)
            query = query.Where(l => l.Status == filter.Status);
        // An assignee filter is honored only for admins and is ignored for everyone else.
        if (_user.IsAdmin && !string.IsNullOrEmpty(filter.AssignedToUserId))
            query = query.Where(l => l.AssignedToUserId == filter.AssignedToUserId);

        // A page below 1 is clamped to 1; with page 3 and PageSize 20, the query skips 40 rows and
        // takes 20.
        var page = Math.Max(1, filter.Page);
        // The count runs before paging, so TotalCount covers every match and not just this page.
        var total = await query.CountAsync(ct);

        // The next follow-up is the earliest pending ScheduledAt; the nullable cast makes a lead
        // with no pending activity give null.
        var items = await query.OrderByDescending(l => l.CreatedAt)
            .Skip((page - 1) * filter.PageSize)
            .Take(filter.PageSize)
            .Select(l => new LeadListItemDto(
                l.Id, l.CustomerName, l.Company, l.Email, l.Phone,
                l.Source, l.Status,
                l.AssignedTo != null ? l.AssignedTo.FullName : null,
                l.FollowUpActivities.Where(a => a.Status == FollowUpStatus.Pending)
                                    .Min(a => (DateTime?)a.ScheduledAt),
                l.CreatedAt))
            .ToListAsync(ct);

        return new PagedResult<LeadListItemDto> { Items = items, Page = page, PageSize = filter.PageSize, TotalCount = total };
    }

    public async Task<LeadDetailsDto> GetDetailsAsync(int id, CancellationToken ct = default)
    {
        // An id that is missing or hidden by the visibility scope throws NotFoundException before
        // the follow-ups are queried.
        var lead = await _db.Leads.AsNoTracking()
            .VisibleTo(_user)
            .Where(l => l.Id == id)
            .Select(l => new
            {
                l.Id, l.CustomerName, l.Company, l.Email, l.Phone, l.Source, l.Status, l.Notes,
                l.AssignedToUserId, AssignedToName = l.AssignedTo != null ? l.AssignedTo.FullName : null,
                l.CreatedAt, l.UpdatedAt
            })
            .FirstOrDefaultAsync(ct) ?? throw new NotFoundException(nameof(Lead), id);

        // Pending follow-ups are listed earliest first, and the projection receives the clock's
        // current time.
        var pending = await _db.FollowUpActivities.AsNoTracking()
            .Where(a => a.LeadId == id && a.Status == FollowUpStatus.Pending)
            .OrderBy(a => a.ScheduledAt)
            .Select(Projections.FollowUpItem(_clock.Now)).ToListAsync(ct);

        // History is listed newest interaction first.
        var history = await _db.FollowUpHistories.AsNoTracking()
            .Where(h => h.LeadId == id).OrderByDescending(h => h.InteractionDate)
            .Select(Projections.HistoryItem).ToListAsync(ct);

        return new LeadDetailsDto
        {
            Id = lead.Id, CustomerName = lead.CustomerName, Company = lead.Company, Email = lead.Email,
            Phone = lead.Phone, Source = lead.Source, Status = lead.Status, Notes = lead.Notes,
            AssignedToUserId = lead.AssignedToUserId, AssignedToName = lead.AssignedToName,
            CreatedAt = lead.CreatedAt, UpdatedAt = lead.UpdatedAt,
            PendingFollowUps = pending, History = history,
        };
    }

    public async Task<LeadInput> GetForEditAsync(int id, CancellationToken ct = default)
    {
        // Editing uses the same visibility-checked lookup, so a hidden lead cannot be loaded for
        // editing.
        var lead = await FindTrackedAsync(id, ct);
        return new LeadInput
        {
            CustomerName = lead.CustomerName, Company = lead.Company, Email = lead.Email,
            Phone = lead.Phone, Source = lead.Source, Status = lead.Status,
            AssignedToUserId = lead.AssignedToUserId, Notes = lead.Notes,
        };
    }

    public async Task<int> CreateAsync(LeadInput input, CancellationToken ct = default)
    {
        var lead = new Lead { CreatedAt = _clock.Now };
        Apply(lead, input);
        // A non-admin always owns the leads they create.
        lead.AssignedToUserId = _user.IsAdmin ? NullIfEmpty(input.AssignedToUserId) : _user.UserId;
        _db.Leads.Add(lead);
        await _db.SaveChangesAsync(ct);
        // The generated Id is read after SaveChangesAsync, once the database has assigned it.
        return lead.Id;
    }

    public async Task UpdateAsync(int id, LeadInput input, CancellationToken ct = default)
    {
        var lead = await FindTrackedAsync(id, ct);
        Apply(lead, input);
        // For non-admins the existing assignment stays unchanged, while an admin who submits a
        // blank assignee clears it.
        if (_user.IsAdmin) lead.AssignedToUserId = NullIfEmpty(input.AssignedToUserId);
        // Only UpdatedAt changes here; CreatedAt keeps the value set at creation.
        lead.UpdatedAt = _clock.Now;
        await _db.SaveChangesAsync(ct);
    }

    public async Task UpdateStatusAsync(int id, LeadStatus status, CancellationToken ct = default)
    {
        var lead = await FindTrackedAsync(id, ct);
        lead.Status = status;
        lead.UpdatedAt = _clock.Now;
        await _db.SaveChangesAsync(ct);
    }

    public async Task DeleteAsync(int id, CancellationToken ct = default)
    {
        var lead = await FindTrackedAsync(id, ct);
        // History and activities are loaded so they can be removed in the same save as the lead.
        var history = await _db.FollowUpHistories.Where(h => h.LeadId == id).ToListAsync(ct);
        var activities = await _db.FollowUpActivities.Where(a => a.LeadId == id).ToListAsync(ct);
        var activityIds = activities.Select(a => a.Id).ToList();

        var linkedLogs = await _db.NotificationLogs
            .Where(n => n.FollowUpActivityId != null && activityIds.Contains(n.FollowUpActivityId.Value))
            .ToListAsync(ct);
        // Linked notification logs are kept but unlinked from the activities being deleted.
        foreach (var log in linkedLogs) log.FollowUpActivityId = null;

        _db.FollowUpHistories.RemoveRange(history);
        _db.FollowUpActivities.RemoveRange(activities);
        _db.Leads.Remove(lead);
        // One SaveChangesAsync commits the unlinking and all removals together.
        await _db.SaveChangesAsync(ct);
    }

    public async Task<IReadOnlyList<LookupItem>> GetLeadLookupAsync(CancellationToken ct = default)
    {
        // Each label shows the company in parentheses, as "Name (Company)", or just the name when
        // the company is null or empty.
        return await _db.Leads.AsNoTracking().VisibleTo(_user).OrderBy(l => l.CustomerName)
            .Select(l => new LookupItem(l.Id.ToString(),
                l.Company != null && l.Company != "" ? $"{l.CustomerName} ({l.Company})" : l.CustomerName))
            .ToListAsync(ct);
    }

    /// <summary>
    /// The query is tracked so callers' changes are saved, and it throws NotFoundException when the
    /// lead is absent or not visible.
    /// </summary>
    private async Task<Lead> FindTrackedAsync(int id, CancellationToken ct) =>
        await _db.Leads.VisibleTo(_user).FirstOrDefaultAsync(l => l.Id == id, ct)
        ?? throw new NotFoundException(nameof(Lead), id);

    /// <summary>
    /// Apply leaves the assignee and timestamps to its callers; CustomerName must not be null
    /// because it is trimmed unconditionally, while Notes is copied untrimmed.
    /// </summary>
    private static void Apply(Lead lead, LeadInput input)
    {
        lead.CustomerName = input.CustomerName.Trim();
        lead.Company = input.Company?.Trim();
        lead.Email = input.Email?.Trim();
        lead.Phone = input.Phone?.Trim();
        lead.Source = input.Source;
        lead.Status = input.Status;
        lead.Notes = input.Notes;
    }

    /// <summary>
    /// Whitespace-only input such as "  " becomes null, which means unassigned.
    /// </summary>
    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value;
}
