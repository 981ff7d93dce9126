/*
 * Declares the history query, which returns one page of items matching a filter.
 */
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Application.Interfaces;

public interface IHistoryService
{
    Task<PagedResult<HistoryItemDto>> GetHistoryAsync(HistoryFilter filter, CancellationToken ct = default);
}
