/*
 * Shows the filterable interaction history page. The filter comes from the query string and goes
 * unchanged to the history service, and a lead dropdown is built alongside the results.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Web.Models;

namespace SalesFollowUp.Web.Controllers;

public class HistoryController : Controller
{
    private readonly IHistoryService _history;
    private readonly ILeadService _leads;

    public HistoryController(IHistoryService history, ILeadService leads)
    {
        _history = history;
        _leads = leads;
    }

    public async Task<IActionResult> Index([FromQuery] HistoryFilter filter, CancellationToken ct)
    {
        var leads = await _leads.GetLeadLookupAsync(ct);
        // A lead is preselected only when its Id matches the filter's LeadId as a string; with no
        // LeadId, nothing is selected.
        var vm = new HistoryIndexViewModel
        {
            Filter = filter,
            Result = await _history.GetHistoryAsync(filter, ct),
            Leads = leads.Select(l => new SelectListItem(l.Name, l.Id, l.Id == filter.LeadId?.ToString()))
        };
        return View(vm);
    }
}
