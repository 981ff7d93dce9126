/*
 * Serves the lead pages: a filtered list, details, create and edit forms, status changes and
 * deletion, with each data operation passed to the lead service. GET form actions and rejected
 * posts build their view model through FormAsync, which adds the list of assignable users only
 * when the current user is an admin. Every state-changing action is an antiforgery-checked POST
 * that stores a success message in TempData and then redirects, so a browser refresh does not
 * resubmit the form. A successful create goes straight to scheduling a follow-up for the new lead.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Enums;
using SalesFollowUp.Web.Infrastructure;
using SalesFollowUp.Web.Models;

namespace SalesFollowUp.Web.Controllers
{
    public class LeadsController : Controller
    {
        private readonly ILeadService _leads;
        private readonly IUserLookupService _users;
        private readonly ICurrentUserService _currentUser;

        public LeadsController(ILeadService leads, IUserLookupService users,
                               ICurrentUserService currentUser)
        {
            _leads = leads;
            _users = users;
            _currentUser = currentUser;
        }

        public async Task<IActionResult> Index([FromQuery] LeadFilter filter, CancellationToken ct)
        {
            // Non-admins get an empty user list, so the user lookup service is queried only for
            // admins.
            var model = new LeadIndexViewModel
            {
                Filter = filter,
                Result = await _leads.GetLeadsAsync(filter, ct),
                Users = _currentUser.IsAdmin ? await UserOptionsAsync(ct) : Enumerable.Empty<SelectListItem>()
            };

            return View(model);
        }

        public async Task<IActionResult> Details(int id, CancellationToken ct)
        {
            var lead = await _leads.GetDetailsAsync(id, ct);
            return View(lead);
        }

        [HttpGet]
        public async Task<IActionResult> Create(CancellationToken ct)
        {
            // A new lead starts out assigned to the current user; passing a null id tells the form
            // it is creating rather than editing.
            var model = await FormAsync(null, new LeadInput { AssignedToUserId = _currentUser.UserId }, ct);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Create([Bind(Prefix = "Input")] LeadInput input, CancellationToken ct)
        {
            if (!ModelState.IsValid)
            {
                // The dropdown options are not posted back, so they are rebuilt here while the
                // user's submitted values and validation errors are kept.
                return View(await FormAsync(null, input, ct));
            }

            var id = await _leads.CreateAsync(input, ct);
            TempData.Success($"Lead \"{input.CustomerName}\" added. Schedule the first follow-up below.");

            // The new id is passed as leadId to the FollowUps Create action, which matches the
            // message asking the user to schedule the first follow-up.
            return RedirectToAction("Create", "FollowUps", new { leadId = id });
        }

        [HttpGet]
        public async Task<IActionResult> Edit(int id, CancellationToken ct)
        {
            var input = await _leads.GetForEditAsync(id, ct);
            var model = await FormAsync(id, input, ct);
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Edit(int id, [Bind(Prefix = "Input")] LeadInput input, CancellationToken ct)
        {
            if (!ModelState.IsValid)
            {
                // The route id is kept on the rebuilt form so that the re-rendered form still
                // posts back to this lead.
                return View(await FormAsync(id, input, ct));
            }

            await _leads.UpdateAsync(id, input, ct);
            TempData.Success("Lead updated.");
            return RedirectToAction(nameof(Details), new { id });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> UpdateStatus(int id, LeadStatus status, CancellationToken ct)
        {
            // The status is bound from the posted form value; its display name is reused below for
            // the confirmation message.
            await _leads.UpdateStatusAsync(id, status, ct);
            TempData.Success($"Status changed to {status.GetDisplayName()}.");
            return RedirectToAction(nameof(Details), new { id });
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Delete(int id, CancellationToken ct)
        {
            await _leads.DeleteAsync(id, ct);
            TempData.Success("Lead deleted.");
            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Shared builder for the create and edit forms: Id is null for a create and the lead id
        /// for an edit.
        /// </summary>
        private async Task<LeadFormViewModel> FormAsync(int? id, LeadInput input, CancellationToken ct) => new()
        {
            Id = id,
            Input = input,
            Users = _currentUser.IsAdmin ? await UserOptionsAsync(ct) : Enumerable.Empty<SelectListItem>()
        };

        private async Task<IEnumerable<SelectListItem>> UserOptionsAsync(CancellationToken ct)
        {
            var users = await _users.GetAssignableUsersAsync(ct);
            // SelectListItem takes the text first and the value second, so the user's Name is
            // shown and their Id is submitted.
            return users.Select(u => new SelectListItem(u.Name, u.Id));
        }
    }
}
