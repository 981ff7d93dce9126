/*
 * Form data for recording a finished interaction with a lead, which can also move the lead to a
 * new status and book the next follow-up. Attributes check each field on its own. Validate adds
 * the checks that span fields, and both of its errors are attached to NextScheduledAt.
 */
using System.ComponentModel.DataAnnotations;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

/// <summary>
/// Presence of <see cref="FollowUpActivityId"/> marks it as pre-filled from a follow-up activity.
/// </summary>
public class CompleteFollowUpInput : IValidatableObject
{
    public int? FollowUpActivityId { get; set; }

    /// <summary>
    /// An unset LeadId stays 0, which is outside the range, so the lead-selection message is shown.
    /// </summary>
    [Range(1, int.MaxValue, ErrorMessage = "Please select a lead.")]
    [Display(Name = "Lead")]
    public int LeadId { get; set; }

    /// <summary>
    /// Nullable so that a date that was never posted stays null and Required rejects it, instead of
    /// the default DateTime value slipping through.
    /// </summary>
    [Required]
    [Display(Name = "Interaction date & time")]
    public DateTime? InteractionDate { get; set; }

    public FollowUpMethod Method { get; set; }

    [Required]
    [StringLength(4000)]
    [Display(Name = "Discussion notes")]
    public string DiscussionNotes { get; set; } = string.Empty;

    [StringLength(2000)]
    [Display(Name = "Customer response")]
    public string? CustomerResponse { get; set; }

    [Display(Name = "Update lead status to")]
    public LeadStatus NewStatus { get; set; }

    [Display(Name = "Schedule next follow-up")]
    public bool ScheduleNext { get; set; }

    [Display(Name = "Next follow-up date & time")]
    public DateTime? NextScheduledAt { get; set; }

    [Display(Name = "Next method")]
    public FollowUpMethod NextMethod { get; set; }

    [Display(Name = "Next priority")]
    public FollowUpPriority NextPriority { get; set; } = FollowUpPriority.Normal;

    [StringLength(2000)]
    [Display(Name = "Next follow-up notes")]
    public string? NextNotes { get; set; }

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        // When ScheduleNext is false, NextScheduledAt is not checked at all. This check and the
        // next one can't both fire, because this one needs a null date and the next needs a value.
        if (ScheduleNext && NextScheduledAt is null)
            yield return new ValidationResult(
                "Choose when the next follow-up should happen.",
                new[] { nameof(NextScheduledAt) });

        // Equal times fail as well as earlier ones: an interaction at 10:00 with the next
        // follow-up at 10:00 is rejected, while 10:01 passes. If InteractionDate is null this
        // check is skipped.
        if (ScheduleNext && NextScheduledAt.HasValue && InteractionDate.HasValue
            && NextScheduledAt <= InteractionDate)
            yield return new ValidationResult(
                "The next follow-up must be after this interaction.",
                new[] { nameof(NextScheduledAt) });
    }
}
