/*
 * Unit tests for LeadService against TestDb. They check that a member can reach only their own
 * leads. They also cover how create trims input and chooses the assignee, how search, status,
 * assignee filters and paging combine, and what a delete removes or detaches. Each service is
 * built on a fresh context with a FixedClock at TestDb.Noon and a given user.
 */
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Application.Services;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Domain.Enums;

namespace SalesFollowUp.Tests;

public class LeadServiceTests : IDisposable
{
    private readonly TestDb _db = new();

    /// <summary>
    /// Each call gets a new context, so the assertions read what earlier calls saved.
    /// </summary>
    private LeadService Service(TestUser user) => new(_db.New(), user, new FixedClock(TestDb.Noon));

    [Fact]
    public async Task Member_lists_opens_edits_and_deletes_only_their_own_leads()
    {
        var own = _db.Lead("Own", "m1");
        var other = _db.Lead("Other", "m2");
        var leads = Service(TestDb.M1);

        // Only m1's own lead is listed. Details, update and delete on m2's lead all fail as not
        // found, and both leads remain afterwards.
        Assert.Equal(new[] { "Own" }, (await leads.GetLeadsAsync(new LeadFilter())).Items.Select(l => l.CustomerName));
        Assert.Equal("Own", (await leads.GetDetailsAsync(own.Id)).CustomerName);
        await Assert.ThrowsAsync<NotFoundException>(() => leads.GetDetailsAsync(other.Id));
        await Assert.ThrowsAsync<NotFoundException>(() => leads.UpdateAsync(other.Id, new LeadInput { CustomerName = "X" }));
        await Assert.ThrowsAsync<NotFoundException>(() => leads.DeleteAsync(other.Id));
        Assert.Equal(2, await _db.New().Leads.CountAsync());
    }

    [Fact]
    public async Task New_lead_goes_to_the_member_who_adds_it_and_to_the_admins_choice()
    {
        // The member's choice of m2 is ignored, and the lead goes to m1. The name " Ann " is
        // stored trimmed as "Ann".
        var byMember = await Service(TestDb.M1).CreateAsync(new LeadInput { CustomerName = " Ann ", AssignedToUserId = "m2" });
        var byAdmin = await Service(TestDb.Admin).CreateAsync(new LeadInput { CustomerName = "Bob", AssignedToUserId = "m2" });
        // An assignee made only of whitespace is stored as null, which leaves the lead unassigned.
        var unassigned = await Service(TestDb.Admin).CreateAsync(new LeadInput { CustomerName = "Cy", AssignedToUserId = " " });

        var leads = await _db.New().Leads.ToDictionaryAsync(l => l.Id);
        Assert.Equal(("Ann", "m1"), (leads[byMember].CustomerName, leads[byMember].AssignedToUserId));
        Assert.Equal("m2", leads[byAdmin].AssignedToUserId);
        Assert.Null(leads[unassigned].AssignedToUserId);
    }

    [Fact]
    public async Task Search_status_assignee_filter_and_paging()
    {
        // Each lead carries a different searchable field (company, email or phone), and CreatedAt
        // goes up a day each time, which fixes the list order.
        _db.Add(new Lead { CustomerName = "Ann", Company = "Acme", AssignedToUserId = "m1", CreatedAt = TestDb.Noon });
        _db.Add(new Lead { CustomerName = "Bob", Email = "bob@zeta.test", AssignedToUserId = "m1", CreatedAt = TestDb.Noon.AddDays(1) });
        _db.Add(new Lead { CustomerName = "Cy", Phone = "555-0101", Status = LeadStatus.Lost, AssignedToUserId = "m2", CreatedAt = TestDb.Noon.AddDays(2) });

        async Task<string[]> Names(TestUser user, LeadFilter filter) =>
            (await Service(user).GetLeadsAsync(filter)).Items.Select(l => l.CustomerName).ToArray();

        // The search term is trimmed, and it matches the company for Ann, the email for Bob and
        // the phone for Cy.
        Assert.Equal(new[] { "Ann" }, await Names(TestDb.Admin, new LeadFilter { Search = " Acm " }));
        Assert.Equal(new[] { "Bob" }, await Names(TestDb.Admin, new LeadFilter { Search = "zeta" }));
        Assert.Equal(new[] { "Cy" }, await Names(TestDb.Admin, new LeadFilter { Search = "0101" }));
        Assert.Equal(new[] { "Ann" }, await Names(TestDb.Admin, new LeadFilter { Search = "An" }));
        Assert.Equal(new[] { "Cy" }, await Names(TestDb.Admin, new LeadFilter { Status = LeadStatus.Lost }));
        Assert.Equal(new[] { "Cy" }, await Names(TestDb.Admin, new LeadFilter { AssignedToUserId = "m2" }));
        // A member's assignee filter is ignored: they only ever see their own leads.
        Assert.Equal(new[] { "Bob", "Ann" }, await Names(TestDb.M1, new LeadFilter { AssignedToUserId = "m2" }));

        // Three leads at page size 2: page 1 holds Cy and Bob, and page 2 holds only Ann, so there
        // is a previous page and no next page.
        var page2 = await Service(TestDb.Admin).GetLeadsAsync(new LeadFilter { Page = 2, PageSize = 2 });
        Assert.Equal((3, 2, false, true), (page2.TotalCount, page2.TotalPages, page2.HasNext, page2.HasPrevious));
        Assert.Equal("Ann", Assert.Single(page2.Items).CustomerName);
    }

    [Fact]
    public async Task Delete_removes_activities_and_history_and_keeps_notification_logs_unlinked()
    {
        var lead = _db.Lead("Ann", "m1");
        var activity = _db.Activity(lead.Id, TestDb.Noon);
        _db.Add(new FollowUpHistory { LeadId = lead.Id, FollowUpActivityId = activity.Id, DiscussionNotes = "n", InteractionDate = TestDb.Noon });
        _db.Add(new NotificationLog { UserId = "m1", FollowUpActivityId = activity.Id, Recipient = "a", Subject = "s", SentAt = TestDb.Noon });

        // Deleting the lead removes its activity and history. The notification log survives with
        // FollowUpActivityId set to null.
        await Service(TestDb.M1).DeleteAsync(lead.Id);

        using var db = _db.New();
        Assert.Empty(db.Leads);
        Assert.Empty(db.FollowUpActivities);
        Assert.Empty(db.FollowUpHistories);
        Assert.Null(Assert.Single(db.NotificationLogs).FollowUpActivityId);
    }

    public void Dispose() => _db.Dispose();
}
