using System.ComponentModel.DataAnnotations;

namespace SalesFollowUp.Domain.Enums;

public enum LeadStatus
{
    New,
    Contacted,
    /// <summary>The won state, shown as "Won".</summary>
    [Display(Name = "Won")]
    Closed,
    Lost
}
