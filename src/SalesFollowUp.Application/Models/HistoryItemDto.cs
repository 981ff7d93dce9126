/*
 * Immutable record of one logged interaction, carrying the lead's status before and after it and
 * who recorded it.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

public sealed record HistoryItemDto(
    int Id,
    int LeadId,
    string LeadName,
    string? Company,
    DateTime InteractionDate,
    FollowUpMethod Method,
    string DiscussionNotes,
    string? CustomerResponse,
    LeadStatus StatusBefore,
    LeadStatus StatusAfter,
    string RecordedByName);
