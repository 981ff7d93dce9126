/*
 * Immutable row for one scheduled follow-up, carrying its lead's name, company and status, and
 * whether it is overdue.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public sealed record FollowUpItemDto(
    int Id,
    int LeadId,
    string LeadName,
    string? Company,
    LeadStatus LeadStatus,
    DateTime ScheduledAt,
    FollowUpMethod Method,
    FollowUpPriority Priority,
    FollowUpStatus Status,
    string? Notes,
    string AssignedToName,
    bool IsOverdue);
