/*
 * Serves the dashboard built by the dashboard service, and the shared error page.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Web.Models;

namespace SalesFollowUp.Web.Controllers;

public class HomeController : Controller
{
    private readonly IDashboardService _dashboard;

    public HomeController(IDashboardService dashboard)
    {
        _dashboard = dashboard;
    }

    public async Task<IActionResult> Index(CancellationToken ct)
    {
        var dashboard = await _dashboard.GetDashboardAsync(ct);
        return View(dashboard);
    }

    /// <summary>
    /// The error page opens without sign-in and is never cached. Its request id is the current
    /// trace activity's id, or the request's trace identifier when no activity is running.
    /// </summary>
    [AllowAnonymous]
    [ResponseCache(Duration = 0, Location = ResponseCacheLocation.None, NoStore = true)]
    public IActionResult Error() =>
        View(new ErrorViewModel { RequestId = Activity.Current?.Id ?? HttpContext.TraceIdentifier });
}
