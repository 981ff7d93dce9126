/*
 * Serves the current user's reminder settings page, which also shows a paged delivery log, and
 * offers a test email and an admin-only manual reminder run. Settings and logs are scoped by the
 * current user's id, and BuildAsync assembles the page for both the GET and a rejected POST.
 * Admins can switch the log to show all users. The page also reports whether SMTP is configured,
 * which requires both a host and a sender address.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Infrastructure.Email;
using SalesFollowUp.Web.Infrastructure;
using SalesFollowUp.Web.Models;

namespace SalesFollowUp.Web.Controllers
{
    public class RemindersController : Controller
    {
        private readonly IReminderSettingsService _settings;
        private readonly IReminderService _reminders;
        private readonly ICurrentUserService _currentUser;
        private readonly SmtpOptions _smtp;

        public RemindersController(IReminderSettingsService settings, IReminderService reminders,
                                   ICurrentUserService currentUser, IOptions<SmtpOptions> smtp)
        {
            _settings = settings;
            _reminders = reminders;
            _currentUser = currentUser;
            // The options value is read once here and kept for the lifetime of the controller.
            _smtp = smtp.Value;
        }

        [HttpGet]
        public async Task<IActionResult> Index(int page = 1, bool all = false, CancellationToken ct = default)
        {
            // The settings form is reloaded from storage on every GET, so a redirect after saving
            // shows the stored values.
            var input = await _settings.GetAsync(UserId, ct);
            return View(await BuildAsync(input, page, all, ct));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Index([Bind(Prefix = "Input")] ReminderSettingsInput input, CancellationToken ct)
        {
            // A rejected save falls back to page 1 of the user's own log, whatever log view was
            // open before.
            if (!ModelState.IsValid)
                return View(await BuildAsync(input, 1, false, ct));

            await _settings.UpdateAsync(UserId, input, ct);
            TempData.Success("Reminder settings saved.");
            return RedirectToAction(nameof(Index));
        }

        /// <summary>Sends a test message so SMTP/recipient problems surface on the page, not later.</summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SendTest(CancellationToken ct)
        {
            // Only a success flag comes back; the failure message sends the user to the delivery
            // log for details.
            var ok = await _reminders.SendTestEmailAsync(UserId, ct);
            if (ok) TempData.Success("Test email sent. Check your inbox.");
            else TempData.Error("Test email failed. See the delivery log below for the error.");

            return RedirectToAction(nameof(Index));
        }

        /// <summary>
        /// Runs the reminder pass on demand.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        [Authorize(Roles = "Admin")]
        public async Task<IActionResult> RunNow(CancellationToken ct)
        {
            // Due reminders are sent first and daily digests second; both counts go into the
            // message.
            var reminders = await _reminders.SendDueRemindersAsync(ct);
            var digests = await _reminders.SendDailyDigestsAsync(ct);

            TempData.Success($"Reminder pass finished: {reminders} reminder(s) and {digests} digest(s) attempted.");
            // all=true asks for the all-users log, which BuildAsync grants only if IsAdmin is also
            // true.
            return RedirectToAction(nameof(Index), new { all = true });
        }

        private string UserId => _currentUser.UserId;

        private async Task<ReminderSettingsViewModel> BuildAsync(ReminderSettingsInput input,
                                                                 int page, bool all, CancellationToken ct)
        {
            // A non-admin who passes all=true in the query still sees only their own log.
            var showAll = all && _currentUser.IsAdmin;
            // For the all-users view, null is passed in place of a user id. Pages hold 20 entries
            // each.
            var logs = await _settings.GetLogsAsync(showAll ? null : UserId, page, 20, ct);

            return new ReminderSettingsViewModel
            {
                Input = input,
                Logs = logs,
                Email = User.Identity?.Name,
                SmtpConfigured = !string.IsNullOrWhiteSpace(_smtp.Host) && !string.IsNullOrWhiteSpace(_smtp.FromEmail),
                ShowAllLogs = showAll
            };
        }
    }
}
