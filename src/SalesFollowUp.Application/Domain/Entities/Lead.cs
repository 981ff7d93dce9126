/*
 * A prospective customer with contact details, a source, a status and an optional assigned user.
 * It owns its scheduled follow-ups through FollowUpActivities, and deleting the lead cascades to
 * them in the database.
 */
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Domain.Entities;

public class Lead
{
    public int Id { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string? Company { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public LeadSource Source { get; set; }
    public LeadStatus Status { get; set; }
    public string? Notes { get; set; }
    /// <summary>
    /// Nullable: when the assigned user is deleted, this becomes null and the lead is kept.
    /// </summary>
    public string? AssignedToUserId { get; set; }
    public ApplicationUser? AssignedTo { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    /// <summary>
    /// Initialised empty so that a new lead can take follow-ups without a null check.
    /// </summary>
    public ICollection<FollowUpActivity> FollowUpActivities { get; set; } = new List<FollowUpActivity>();

    /// <summary>Won (Closed) or Lost; not stored.</summary>
    public bool IsClosed => Status is LeadStatus.Closed or LeadStatus.Lost;
}
