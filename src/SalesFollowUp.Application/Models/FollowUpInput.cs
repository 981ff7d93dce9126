/*
 * Form data for booking a follow-up against a lead, with a chosen lead, a date and capped notes
 * enforced by attributes.
 */
using System.ComponentModel.DataAnnotations;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

/// <summary>Form model for scheduling a follow-up.</summary>
public class FollowUpInput
{
    [Range(1, int.MaxValue, ErrorMessage = "Please select a lead.")]
    [Display(Name = "Lead")]
    public int LeadId { get; set; }

    /// <summary>
    /// Nullable so a missing date fails Required rather than binding as the default DateTime.
    /// </summary>
    [Required]
    [Display(Name = "Follow-up date & time")]
    public DateTime? ScheduledAt { get; set; }

    public FollowUpMethod Method { get; set; }

    public FollowUpPriority Priority { get; set; } = FollowUpPriority.Normal;

    [StringLength(2000)]
    public string? Notes { get; set; }
}
