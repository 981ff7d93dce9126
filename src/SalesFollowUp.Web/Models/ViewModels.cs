/*
 * Carriers between controllers and Razor views. Each pairs a filter or input model with its query
 * result and the SelectListItem lists that fill the drop-downs. Collections default to empty and
 * objects to new instances, so a view renders without null checks when a controller sets only some
 * of the properties. Init-only setters fix the values once the object is built.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Models;

namespace SalesFollowUp.Web.Models;

public class LeadIndexViewModel
{
    public LeadFilter Filter { get; init; } = new();
    public PagedResult<LeadListItemDto> Result { get; init; } = new();
    /// <summary>
    /// Options for the assigned-user drop-down; empty unless the controller fills them.
    /// </summary>
    public IEnumerable<SelectListItem> Users { get; init; } = [];
}

/// <summary>A null Id is a new lead.</summary>
public class LeadFormViewModel
{
    public int? Id { get; init; }
    public LeadInput Input { get; init; } = new();
    public IEnumerable<SelectListItem> Users { get; init; } = [];
}

/// <summary>A null Id is a new follow-up.</summary>
public class FollowUpFormViewModel
{
    public int? Id { get; init; }
    public FollowUpInput Input { get; init; } = new();
    /// <summary>
    /// Options for choosing the lead a follow-up belongs to.
    /// </summary>
    public IEnumerable<SelectListItem> Leads { get; init; } = [];
}

/// <summary>Activity is the follow-up being completed, or null when an interaction is logged on its own.</summary>
public class CompleteFollowUpViewModel
{
    public CompleteFollowUpInput Input { get; init; } = new();
    public FollowUpItemDto? Activity { get; init; }
    public IEnumerable<SelectListItem> Leads { get; init; } = [];
}

public class HistoryIndexViewModel
{
    public HistoryFilter Filter { get; init; } = new();
    public PagedResult<HistoryItemDto> Result { get; init; } = new();
    public IEnumerable<SelectListItem> Leads { get; init; } = [];
}

public class ReminderSettingsViewModel
{
    public ReminderSettingsInput Input { get; init; } = new();
    /// <summary>
    /// One page of notification log rows, empty by default.
    /// </summary>
    public PagedResult<NotificationLogDto> Logs { get; init; } = new();
    public string? Email { get; init; }
    /// <summary>
    /// Flags for the view to show, set by the controller from the SMTP settings and the request.
    /// </summary>
    public bool SmtpConfigured { get; init; }
    public bool ShowAllLogs { get; init; }
}

public class ErrorViewModel
{
    public string? RequestId { get; init; }
}
