/*
 * Drives the lead pages end to end through a signed-in WebApp client. Leads are seeded through
 * _app.Db and assigned to the seeded member. The tests cover list search, status filter and paging
 * links, create validation and the redirect after create, edit, status change, delete, and the
 * follow-ups and history shown on the details and history pages.
 */
using System.Net;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class LeadPagesTests : IDisposable
{
    private readonly WebApp _app = new();

    /// <summary>
    /// CreatedAt is set to the current time minus daysAgo, so the list order, newest first, follows
    /// the daysAgo values.
    /// </summary>
    private Lead AddLead(string name, LeadStatus status = LeadStatus.New, int daysAgo = 0) => _app.Db(db =>
        db.Leads.Add(new Lead
        {
            CustomerName = name, Status = status, CreatedAt = DateTime.Now.AddDays(-daysAgo),
            AssignedToUserId = db.Users.Single(u => u.Email == "member@example.com").Id
        }).Entity);

    [Fact]
    public async Task The_list_filters_and_pages_keeping_the_filter()
    {
        for (var i = 0; i < 16; i++) AddLead($"Lead {i:00}", daysAgo: i);
        // Zed is the only Lost lead and the oldest, so it can be found only by searching or
        // filtering, not on the first page of plain results.
        AddLead("Zed", LeadStatus.Lost, daysAgo: 20);
        var client = await _app.SignInAsync();

        var search = await client.GetStringAsync("/Leads?Search=Zed");
        Assert.Contains(">Zed<", search);
        Assert.DoesNotContain("Lead 00", search);
        Assert.Contains(">Zed<", await client.GetStringAsync("/Leads?Status=Lost"));
        var first = await client.GetStringAsync("/Leads?Search=Lead");
        // The next-page link keeps the search in its query string, with the ampersand HTML-encoded
        // as &amp;.
        Assert.Contains("href=\"/Leads?Search=Lead&amp;Page=2\"", first);
        var second = await client.GetStringAsync("/Leads?Search=Lead&Page=2");
        // Lead 15 is the oldest of the sixteen matches, so it is on the second page.
        Assert.Contains("Lead 15", second);
        Assert.Contains("Page 2 of 2 (16 leads)", second);
    }

    [Fact]
    public async Task Adding_a_lead_goes_on_to_schedule_its_first_follow_up_and_an_empty_name_is_refused()
    {
        var client = await _app.SignInAsync();

        // An empty customer name re-renders the form with the required-field message.
        var refused = await client.PostFormAsync("/Leads/Create", "/Leads/Create", ("Input.CustomerName", ""));
        Assert.Contains("The Customer name field is required.", await refused.Content.ReadAsStringAsync());

        var added = await client.PostFormAsync("/Leads/Create", "/Leads/Create", ("Input.CustomerName", "Ann"), ("Input.Email", "ann@acme.test"));
        var id = _app.Db(db => db.Leads.Single(l => l.CustomerName == "Ann").Id);
        // After a lead is created, the app moves straight on to scheduling its first follow-up,
        // with the new lead's id in the query.
        Assert.Equal($"/FollowUps/Create?leadId={id}", added.Headers.Location!.ToString());
    }

    [Fact]
    public async Task Editing_a_lead_saves_its_fields()
    {
        var lead = AddLead("Ann");
        var client = await _app.SignInAsync();

        await client.PostFormAsync($"/Leads/Edit/{lead.Id}", $"/Leads/Edit/{lead.Id}",
            ("Input.CustomerName", "Ann Smith"), ("Input.Company", "Acme"), ("Input.Status", "Contacted"));

        var details = await client.GetStringAsync($"/Leads/Details/{lead.Id}");
        Assert.Contains("<h1>Ann Smith</h1>", details);
        Assert.Contains("<td>Acme</td>", details);
    }

    [Fact]
    public async Task Changing_the_status_shows_won()
    {
        var lead = AddLead("Ann");
        var client = await _app.SignInAsync();

        await client.PostFormAsync($"/Leads/Details/{lead.Id}", $"/Leads/UpdateStatus/{lead.Id}", ("status", "Closed"));

        // The Closed status is shown on the page as Won.
        Assert.Contains("<tr><th>Status</th><td>Won</td></tr>", await client.GetStringAsync($"/Leads/Details/{lead.Id}"));
    }

    [Fact]
    public async Task Deleting_a_lead_removes_it()
    {
        var lead = AddLead("Ann");
        var client = await _app.SignInAsync();

        var deleted = await client.PostFormAsync($"/Leads/Details/{lead.Id}", $"/Leads/Delete/{lead.Id}");

        // After the delete, the app redirects to the lead list, and the deleted lead's details
        // page answers 404.
        Assert.Equal("/Leads", deleted.Headers.Location!.ToString());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/Leads/Details/{lead.Id}")).StatusCode);
    }

    [Fact]
    public async Task Details_show_pending_follow_ups_and_history_and_the_history_page_filters_by_lead()
    {
        var ann = AddLead("Ann");
        var bob = AddLead("Bob");
        // The lambda returns the last added entry only because Db takes a function with a result;
        // the returned value is not used.
        _app.Db(db =>
        {
            db.FollowUpActivities.Add(new FollowUpActivity { LeadId = ann.Id, ScheduledAt = DateTime.Now.AddDays(1), Notes = "Bring samples" });
            db.FollowUpHistories.Add(new FollowUpHistory { LeadId = ann.Id, InteractionDate = DateTime.Now, DiscussionNotes = "Asked for a quote" });
            return db.FollowUpHistories.Add(new FollowUpHistory { LeadId = bob.Id, InteractionDate = DateTime.Now, DiscussionNotes = "Not now" });
        });
        var client = await _app.SignInAsync();

        var details = await client.GetStringAsync($"/Leads/Details/{ann.Id}");
        Assert.Contains("Bring samples", details);
        Assert.Contains("Asked for a quote", details);
        var history = await client.GetStringAsync($"/History?LeadId={ann.Id}");
        Assert.Contains("Asked for a quote", history);
        // Bob's history stays off the page because the history page is filtered to Ann's LeadId.
        Assert.DoesNotContain("Not now", history);
    }

    public void Dispose() => _app.Dispose();
}
