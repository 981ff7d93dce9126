/*
 * Query criteria for interaction history. Every criterion is optional, and paging starts at page 1
 * with 20 items per page.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public class HistoryFilter
{
    public string? Search { get; set; }
    public int? LeadId { get; set; }
    public FollowUpMethod? Method { get; set; }
    public DateTime? From { get; set; }
    public DateTime? To { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}
