/*
 * Records one past interaction with a lead and may tie it to a scheduled follow-up. It keeps the
 * lead status before and after the interaction, so each change of status can be traced row by row.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Domain.Entities;

/// <summary>A recorded interaction with a lead and the status it moved the lead to.</summary>
public class FollowUpHistory
{
    public int Id { get; set; }
    public int LeadId { get; set; }
    public Lead Lead { get; set; } = null!;
    /// <summary>
    /// Nullable, so an interaction can be logged with no scheduled follow-up behind it.
    /// </summary>
    public int? FollowUpActivityId { get; set; }
    public FollowUpActivity? FollowUpActivity { get; set; }
    public DateTime InteractionDate { get; set; }
    public FollowUpMethod Method { get; set; }
    public string DiscussionNotes { get; set; } = string.Empty;
    public string? CustomerResponse { get; set; }
    /// <summary>
    /// StatusBefore and StatusAfter are stored as the integer values of LeadStatus.
    /// </summary>
    public LeadStatus StatusBefore { get; set; }
    public LeadStatus StatusAfter { get; set; }
    public string? RecordedByUserId { get; set; }
    public ApplicationUser? RecordedBy { get; set; }
    public DateTime CreatedAt { get; set; }
}
