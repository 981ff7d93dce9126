/*
 * End-to-end tests that drive the web app over HTTP for sign-in redirects, per-user data scoping
 * and the admin-only reminder run. xUnit builds a new class instance for each test, so each test
 * gets its own WebApp and disposes it afterwards.
 */
using System.Net;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class WebHostTests : IDisposable
{
    private readonly WebApp _app = new();

    [Fact]
    public async Task An_anonymous_request_is_sent_to_the_login_page()
    {
        // Redirects are not followed, so the test can read the 302 and its Location header rather
        // than the login page it leads to.
        var response = await _app.CreateClient(new() { AllowAutoRedirect = false }).GetAsync("/Leads");
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.StartsWith("/Identity/Account/Login", response.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task A_members_dashboard_counts_only_their_leads_and_another_users_lead_is_404()
    {
        // The member owns one open and one closed lead, while the other user owns two leads, so a
        // count of 2 or more on either figure would mean the other user's leads leaked in.
        var member = _app.UserId("member@example.com");
        var other = _app.Db(db =>
        {
            db.Leads.Add(new Lead { CustomerName = "Mine", AssignedToUserId = member });
            db.Leads.Add(new Lead { CustomerName = "Mine won", Status = LeadStatus.Closed, AssignedToUserId = member });
            var lead = new Lead { CustomerName = "Theirs", AssignedToUserId = _app.UserId("other@example.com") };
            db.Leads.Add(lead);
            db.Leads.Add(new Lead { CustomerName = "Theirs too", AssignedToUserId = lead.AssignedToUserId });
            return lead;
        });
        var client = await _app.SignInAsync();

        var dashboard = await client.GetStringAsync("/");
        Assert.Contains("<span class=\"figure\" id=\"active\">1</span>", dashboard);
        Assert.Contains("<span class=\"figure\" id=\"won\">1</span>", dashboard);
        // Another user's lead must come back as 404 rather than a forbidden status.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Leads/Details/{other.Id}")).StatusCode);
    }

    [Fact]
    public async Task Run_now_is_refused_to_a_member_and_runs_for_the_admin()
    {
        var member = await _app.SignInAsync();
        // A member posting to RunNow is redirected to an AccessDenied page.
        var refused = await member.PostFormAsync("/Reminders", "/Reminders/RunNow");
        Assert.Contains("AccessDenied", refused.Headers.Location!.ToString());

        var admin = await _app.SignInAdminAsync();
        var ran = await admin.PostFormAsync("/Reminders", "/Reminders/RunNow");
        // The admin is sent back to the reminders page with all=True, and since this test seeds no
        // leads or activities the summary reports zero of each.
        Assert.Equal("/Reminders?all=True", ran.Headers.Location!.ToString());
        Assert.Contains("Reminder pass finished: 0 reminder(s) and 0 digest(s) attempted.", await admin.GetStringAsync("/Reminders?all=True"));
    }

    public void Dispose() => _app.Dispose();
}
