/*
 * Serves the follow-up screens: a calendar feed, scheduling and editing forms, cancellation, and
 * recording an outcome. Each action hands the work to the follow-up service and only shapes input
 * and output for the views. Every form view is built through FormAsync or CompletionFormAsync,
 * which reload the lead dropdown, so a form shown again after failed validation gets its options
 * back. Successful posts set a TempData success message and redirect, mostly to the lead's details
 * page.
 */
using System.Linq;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Application.Services;
using SalesFollowUp.Domain.Enums;
using SalesFollowUp.Web.Infrastructure;
using SalesFollowUp.Web.Models;

namespace SalesFollowUp.Web.Controllers;

public class FollowUpsController : Controller
{
    private readonly IFollowUpService _followUps;
    private readonly ILeadService _leads;
    private readonly IClock _clock;

    public FollowUpsController(IFollowUpService followUps, ILeadService leads, IClock clock)
    {
        _followUps = followUps;
        _leads = leads;
        _clock = clock;
    }

    // ---- Calendar ---------------------------------------------------------

    public IActionResult Calendar() => View();

    /// <summary>
    /// Feed for the calendar widget: start and end arrive as query strings, and if either fails to
    /// parse the response is 400.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Events(string start, string end, CancellationToken ct)
    {
        if (!DateTimeOffset.TryParse(start, out var from) || !DateTimeOffset.TryParse(end, out var to))
            return BadRequest();

        // Only the DateTime part of each parsed value is passed on, so the offset is dropped and
        // the range uses the clock time as written in the query.
        var items = await _followUps.GetForRangeAsync(from.DateTime, to.DateTime, ct);

        // Shapes each item into the JSON the calendar reads. The title adds the company after a
        // middle dot only when one is set, and start is written without an offset. A pending item
        // links to its completion form, while any other status links to its lead.
        var events = items.Select(i => new
        {
            id = i.Id,
            title = i.LeadName + (string.IsNullOrEmpty(i.Company) ? "" : " · " + i.Company),
            start = i.ScheduledAt.ToString("yyyy-MM-ddTHH:mm:ss"),
            url = i.Status == FollowUpStatus.Pending
                ? Url.Action(nameof(Complete), new { id = i.Id })
                : Url.Action(nameof(LeadsController.Details), "Leads", new { id = i.LeadId }),
            classNames = new[] { CalendarClass(i) },
            extendedProps = new
            {
                method = i.Method.GetDisplayName(),
                priority = i.Priority.GetDisplayName(),
                status = i.Status.ToString(),
                assignedTo = i.AssignedToName,
                notes = i.Notes,
                icon = Ui.MethodIcon(i.Method)
            }
        });

        return Json(events);
    }

    /// <summary>
    /// The checks run in order, so a completed item is never shown as overdue and an overdue item
    /// hides its priority. Otherwise the class is fu-priority- followed by the priority's enum name
    /// in lower case.
    /// </summary>
    private static string CalendarClass(FollowUpItemDto i) =>
        i.Status == FollowUpStatus.Completed ? "fu-completed"
        : i.IsOverdue ? "fu-overdue"
        : "fu-priority-" + i.Priority.ToString().ToLowerInvariant();

    // ---- Create -----------------------------------------------------------

    [HttpGet]
    public async Task<IActionResult> Create(int? leadId, DateTime? date, CancellationToken ct)
    {
        // A picked calendar day becomes that day at 10:00, and any time already on it is ignored.
        // Without a day, the time comes from FollowUpService.NextBusinessDay applied to the
        // clock's current time. A missing lead id becomes 0.
        var input = new FollowUpInput
        {
            LeadId = leadId ?? 0,
            ScheduledAt = date?.Date.AddHours(10) ?? FollowUpService.NextBusinessDay(_clock.Now)
        };
        return View(await FormAsync(null, input, ct));
    }

    /// <summary>
    /// The Input prefix matches the form view model's Input property, so the posted fields bind
    /// back to it.
    /// </summary>
    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Create([Bind(Prefix = "Input")] FollowUpInput input, CancellationToken ct)
    {
        // The lead list is not posted, so the form is rebuilt with fresh options before it is
        // shown again.
        if (!ModelState.IsValid)
            return View(await FormAsync(null, input, ct));

        await _followUps.ScheduleAsync(input, ct);
        TempData.Success($"Follow-up scheduled for {input.ScheduledAt:ddd dd MMM, h:mm tt}.");
        // Redirects to the lead named in the posted input, not to anything returned by the
        // service.
        return RedirectToAction(nameof(LeadsController.Details), "Leads", new { id = input.LeadId });
    }

    // ---- Edit / cancel ----------------------------------------------------

    [HttpGet]
    public async Task<IActionResult> Edit(int id, CancellationToken ct)
    {
        // Loads the saved values into the same input model that Create uses, so both actions share
        // one form.
        var input = await _followUps.GetForEditAsync(id, ct);
        return View(await FormAsync(id, input, ct));
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Edit(int id, [Bind(Prefix = "Input")] FollowUpInput input, CancellationToken ct)
    {
        if (!ModelState.IsValid)
            return View(await FormAsync(id, input, ct));

        await _followUps.UpdateAsync(id, input, ct);
        TempData.Success("Follow-up updated.");
        return RedirectToAction(nameof(LeadsController.Details), "Leads", new { id = input.LeadId });
    }

    /// <summary>
    /// Returns to returnUrl only when it is local; a missing or external value falls back to the
    /// dashboard.
    /// </summary>
    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Cancel(int id, string? returnUrl, CancellationToken ct)
    {
        await _followUps.CancelAsync(id, ct);
        TempData.Success("Follow-up cancelled.");
        return Url.IsLocalUrl(returnUrl) ? LocalRedirect(returnUrl!) : RedirectToAction(nameof(HomeController.Index), "Home");
    }

    // ---- Complete / log an interaction ------------------------------------

    [HttpGet]
    public async Task<IActionResult> Complete(int id, CancellationToken ct)
    {
        // Completing a scheduled item starts from its activity id, while Log below starts from an
        // optional lead. Both render the Complete view and post to the same Complete action.
        var input = await _followUps.PrepareCompletionAsync(activityId: id, ct: ct);
        return View(await CompletionFormAsync(input, ct));
    }

    [HttpGet]
    public async Task<IActionResult> Log(int? leadId, CancellationToken ct)
    {
        var input = await _followUps.PrepareCompletionAsync(leadId: leadId, ct: ct);
        return View("Complete", await CompletionFormAsync(input, ct));
    }

    [HttpPost, ValidateAntiForgeryToken]
    public async Task<IActionResult> Complete([Bind(Prefix = "Input")] CompleteFollowUpInput input, CancellationToken ct)
    {
        if (!ModelState.IsValid)
            return View(await CompletionFormAsync(input, ct));

        await _followUps.CompleteAsync(input, ct);
        // The message names the next follow-up time only when ScheduleNext is set.
        TempData.Success(input.ScheduleNext
            ? $"Outcome saved. Next follow-up set for {input.NextScheduledAt:ddd dd MMM, h:mm tt}."
            : "Outcome saved.");
        return RedirectToAction(nameof(LeadsController.Details), "Leads", new { id = input.LeadId });
    }

    // ---- Helpers ----------------------------------------------------------

    private async Task<FollowUpFormViewModel> FormAsync(int? id, FollowUpInput input, CancellationToken ct) =>
        new()
        {
            Id = id,
            Input = input,
            Leads = await LeadOptionsAsync(ct)
        };

    /// <summary>
    /// The scheduled activity is fetched only when the input points at one; a free-standing log
    /// leaves Activity null.
    /// </summary>
    private async Task<CompleteFollowUpViewModel> CompletionFormAsync(CompleteFollowUpInput input, CancellationToken ct) =>
        new()
        {
            Input = input,
            Activity = input.FollowUpActivityId is null ? null : await _followUps.GetAsync(input.FollowUpActivityId.Value, ct),
            Leads = await LeadOptionsAsync(ct)
        };

    /// <summary>
    /// Builds dropdown options with the lead's name as the text and its Id as the value.
    /// </summary>
    private async Task<IEnumerable<SelectListItem>> LeadOptionsAsync(CancellationToken ct)
    {
        var leads = await _leads.GetLeadLookupAsync(ct);
        return leads.Select(l => new SelectListItem(l.Name, l.Id));
    }
}
