/*
 * Holds one page of items with the counts needed to move between pages.
 */
namespace SalesFollowUp.Application.Common;

public sealed class PagedResult<T>
{
    public IReadOnlyList<T> Items { get; init; } = Array.Empty<T>();
    public int Page { get; init; }
    public int PageSize { get; init; }
    public int TotalCount { get; init; }

    /// <summary>
    /// Rounds up, so 21 items at size 10 gives 3 pages; a page size of 0 gives 0.
    /// </summary>
    public int TotalPages => PageSize != 0 ? (int)Math.Ceiling(TotalCount / (double)PageSize) : 0;
    public bool HasPrevious => Page > 1;
    public bool HasNext => Page < TotalPages;
}
