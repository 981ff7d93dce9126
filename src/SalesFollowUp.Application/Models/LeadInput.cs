/*
 * Form data for a lead's contact details, source, status and assigned salesperson. Only
 * CustomerName is required, and each text field has a length cap that is checked on validation.
 */
using System.ComponentModel.DataAnnotations;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Application.Models;

/// <summary>Form model for creating or editing a Lead.</summary>
public class LeadInput
{
    [Required]
    [StringLength(150)]
    [Display(Name = "Customer name")]
    public string CustomerName { get; set; } = string.Empty;

    [StringLength(150)]
    public string? Company { get; set; }

    /// <summary>
    /// A null email passes EmailAddress, so the address is checked for format only when one is
    /// given.
    /// </summary>
    [EmailAddress]
    [StringLength(256)]
    public string? Email { get; set; }

    [Phone]
    [StringLength(30)]
    [Display(Name = "Phone number")]
    public string? Phone { get; set; }

    public LeadSource Source { get; set; }

    public LeadStatus Status { get; set; }

    [Display(Name = "Assigned salesperson")]
    public string? AssignedToUserId { get; set; }

    [StringLength(2000)]
    public string? Notes { get; set; }
}
