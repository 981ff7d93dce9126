/*
 * Optional search, status and salesperson criteria for the lead list, shown 15 per page from page
 * 1.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public class LeadFilter
{
    public string? Search { get; set; }
    public LeadStatus? Status { get; set; }
    public string? AssignedToUserId { get; set; }
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 15;
}
