/*
 * Returns one page of interaction-history records visible to the current user, narrowed by
 * optional lead, method, day-range and text-search filters. The filtered query is counted first,
 * then sorted newest first, paged and projected to DTOs, so the total describes every match rather
 * than just the returned page.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Services;

/// <summary>Interaction-history listing with filtering and paging.</summary>
public class HistoryService : IHistoryService
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentUserService _user;

    public HistoryService(IApplicationDbContext db, ICurrentUserService user)
    {
        _db = db;
        _user = user;
    }

    public async Task<PagedResult<HistoryItemDto>> GetHistoryAsync(HistoryFilter filter, CancellationToken ct = default)
    {
        // Entities are read without change tracking, and rows are limited to what VisibleTo allows
        // for the current user.
        var query = _db.FollowUpHistories.AsNoTracking().VisibleTo(_user);

        if (filter.LeadId != null) query = query.Where(h => h.LeadId == filter.LeadId);
        if (filter.Method != null) query = query.Where(h => h.Method == filter.Method);
        // Date-only range.
        if (filter.From != null) query = query.Where(h => h.InteractionDate >= filter.From.Value.Date);
        // Adding one day to the date makes To inclusive: any time on the To day matches, up to the
        // following midnight.
        if (filter.To != null) query = query.Where(h => h.InteractionDate < filter.To.Value.Date.AddDays(1));
        if (!string.IsNullOrWhiteSpace(filter.Search))
        {
            var term = filter.Search.Trim();
            query = query.Where(h => h.Lead.CustomerName.Contains(term)
                || (h.Lead.Company != null && h.Lead.Company.Contains(term))
                || h.DiscussionNotes.Contains(term)
                || (h.CustomerResponse != null && h.CustomerResponse.Contains(term)));
        }

        // A page of zero or less becomes 1; with a page size of 20, page 3 skips 40 rows.
        var page = Math.Max(1, filter.Page);
        var total = await query.CountAsync(ct);
        var items = await query
            .OrderByDescending(h => h.InteractionDate)
            .Skip((page - 1) * filter.PageSize)
            .Take(filter.PageSize)
            .Select(Projections.HistoryItem)
            .ToListAsync(ct);

        return new PagedResult<HistoryItemDto>
        {
            Items = items,
            Page = page,
            PageSize = filter.PageSize,
            TotalCount = total
        };
    }
}
