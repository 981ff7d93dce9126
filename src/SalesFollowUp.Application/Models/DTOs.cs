/*
 * Defines the data shapes for lead list rows, the lead detail view and id-name lookup entries.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

/// <summary>
/// Positional record whose values are passed to its constructor in the declared order.
/// </summary>
public sealed record LeadListItemDto(
    int Id,
    string CustomerName,
    string Company,
    string Email,
    string Phone,
    LeadSource Source,
    LeadStatus Status,
    string AssignedToName,
    DateTime? NextFollowUpAt,
    DateTime CreatedAt);

/// <summary>
/// Init-only properties are set once, through an object initializer.
/// </summary>
public sealed class LeadDetailsDto
{
    public int Id { get; init; }
    public string CustomerName { get; init; } = string.Empty;
    public string? Company { get; init; }
    public string? Email { get; init; }
    public string? Phone { get; init; }
    public LeadSource Source { get; init; }
    public LeadStatus Status { get; init; }
    public string? Notes { get; init; }
    public string AssignedToUserId { get; init; }
    public string AssignedToName { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime? UpdatedAt { get; init; }
    /// <summary>
    /// The pending follow-ups and history start as empty arrays, not null, so a detail view with
    /// neither can be enumerated directly.
    /// </summary>
    public IReadOnlyList<FollowUpItemDto> PendingFollowUps { get; init; } = Array.Empty<FollowUpItemDto>();
    public IReadOnlyList<HistoryItemDto> History { get; init; } = Array.Empty<HistoryItemDto>();
}

/// <summary>
/// Id is a string, so it can hold string keys such as AssignedToUserId.
/// </summary>
public sealed record LookupItem(string Id, string Name);
