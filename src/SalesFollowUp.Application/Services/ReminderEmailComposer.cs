/*
 * Builds the reminder, daily digest and test emails as HTML EmailMessage values but does not send
 * them. Each Compose method builds its body from the P, Row, Button and ItemTable helpers, then
 * hands the subject and body to Wrap, which adds the shared header and footer. Every link starts
 * from the base URL read once in the constructor. Display text goes through E for HTML encoding,
 * while strings that already hold markup are inserted as they are.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.Options;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Application.Interfaces;
using SalesFollowUp.Application.Models;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Application.Services;

public class ReminderEmailComposer : IReminderEmailComposer
{
    private readonly string _baseUrl;

    public ReminderEmailComposer(IOptions<ReminderOptions> options)
    {
        // Trimming the trailing slash lets each link be written as base + "/path"; a value ending
        // in "/" would otherwise give "//Leads/...".
        _baseUrl = options.Value.AppBaseUrl.TrimEnd('/');
    }

    /// <summary>
    /// Needs activity.Lead and its AssignedTo user with an email loaded, or the null-forgiving
    /// access below throws. The message goes to the assigned user's address, and recipientName only
    /// supplies the display name and greeting.
    /// </summary>
    public EmailMessage ComposeReminder(FollowUpActivity activity, string recipientName)
    {
        var lead = activity.Lead;
        // The subject stays plain text here and is encoded only when Wrap places it in the header.
        // The "t" format uses the current culture's short time.
        var subject = $"Reminder: {activity.Method.GetDisplayName()} {lead.CustomerName} at {activity.ScheduledAt:t}";

        // The priority line is passed unencoded because it holds <strong> markup, so only the
        // priority name inside it is encoded. Row drops fields that are null or blank, such as a
        // lead with no phone.
        var body = new StringBuilder()
            .Append(P($"Hi {recipientName},", encode: true))
            .Append(P($"You have a <strong>{E(activity.Priority.GetDisplayName())} priority</strong> follow-up coming up:", encode: false))
            .Append("<table cellpadding='6' style='border-collapse:collapse;font-size:14px'>")
            .Append(Row("Lead", lead.CustomerName))
            .Append(Row("Company", lead.Company))
            .Append(Row("When", activity.ScheduledAt.ToString("dddd, dd MMM yyyy h:mm tt")))
            .Append(Row("Method", activity.Method.GetDisplayName()))
            .Append(Row("Phone", lead.Phone))
            .Append(Row("Email", lead.Email))
            .Append(Row("Notes", activity.Notes))
            .Append("</table>")
            .Append(Button($"{_baseUrl}/FollowUps/Complete/{activity.Id}", "Record outcome"))
            .Append(P($"<a href='{_baseUrl}/Leads/Details/{lead.Id}'>Open lead</a>", encode: false))
            .ToString();

        return new EmailMessage(lead.AssignedTo!.Email!, recipientName, subject, Wrap(subject, body));
    }

    public EmailMessage ComposeDigest(string recipientEmail, string recipientName,
        IReadOnlyList<FollowUpItemDto> dueToday, IReadOnlyList<FollowUpItemDto> overdue)
    {
        // Counts appear even when zero, e.g. "Your follow-ups: 0 today, 2 overdue".
        var subject = $"Your follow-ups: {dueToday.Count} today, {overdue.Count} overdue";
        var body = new StringBuilder()
            .Append(P($"Good morning {recipientName},"));

        // Overdue is listed first, and each section is skipped when its list is empty. With both
        // lists empty, the body holds only the greeting and the dashboard button.
        if (overdue.Count > 0)
        {
            body.Append("<h3 style='color:#b42318;margin:18px 0 6px'>Overdue</h3>");
            body.Append(ItemTable(overdue, showDate: true));
        }
        if (dueToday.Count > 0)
        {
            body.Append("<h3 style='margin:18px 0 6px'>Due today</h3>");
            body.Append(ItemTable(dueToday, showDate: false));
        }

        body.Append(Button($"{_baseUrl}/", "Open dashboard"));
        return new EmailMessage(recipientEmail, recipientName, subject, Wrap(subject, body.ToString()));
    }

    public EmailMessage ComposeTest(string recipientEmail, string recipientName)
    {
        var subject = "Sales Follow-up: test email";
        var body = P($"Hi {recipientName},") +
                   P("Email reminders are configured correctly. You will receive follow-up reminders at this address.");
        return new EmailMessage(recipientEmail, recipientName, subject, Wrap(subject, body));
    }

    private string ItemTable(IEnumerable<FollowUpItemDto> items, bool showDate)
    {
        var sb = new StringBuilder(
            "<table cellpadding='6' style='border-collapse:collapse;font-size:14px;width:100%'>");
        foreach (var i in items)
        {
            // Overdue items can fall on different days, so they show the date and time; items due
            // today show only the time.
            var when = showDate
                ? i.ScheduledAt.ToString("dd MMM h:mm tt")
                : i.ScheduledAt.ToString("h:mm tt");
            sb.Append("<tr style='border-bottom:1px solid #eee'>")
              .Append($"<td style='white-space:nowrap'>{E(when)}</td>")
              .Append($"<td><a href='{_baseUrl}/Leads/Details/{i.LeadId}'>{E(i.LeadName)}</a>{(string.IsNullOrEmpty(i.Company) ? "" : " · " + E(i.Company))}</td>")
              .Append($"<td>{E(i.Method.GetDisplayName())}</td>")
              .Append($"<td>{E(i.Priority.GetDisplayName())}</td>")
              .Append("</tr>");
        }
        return sb.Append("</table>").ToString();
    }

    /// <summary>
    /// In the $$ raw string, interpolation uses double braces. The title is encoded, but inner is
    /// inserted as is because callers pass finished HTML.
    /// </summary>
    private static string Wrap(string title, string inner) =>
        $$"""
        <div style="font-family:Segoe UI,Arial,sans-serif;max-width:620px;margin:auto;border:1px solid #eee;border-radius:8px;overflow:hidden">
          <div style="background:#f6b40e;color:#2b2100;padding:14px 20px;font-weight:600;font-size:16px">{{E(title)}}</div>
          <div style="padding:16px 20px;color:#222">{{inner}}</div>
          <div style="padding:10px 20px;color:#888;font-size:12px;background:#fffaf0">Sent by Sales Follow-up. Change reminder preferences under Reminder Settings.</div>
        </div>
        """;

    /// <summary>
    /// An empty string for null or whitespace values removes the row instead of showing an empty
    /// cell.
    /// </summary>
    private static string Row(string label, string? value) =>
        string.IsNullOrWhiteSpace(value) ? "" : $"<tr><td style='color:#666'>{E(label)}</td><td>{E(value)}</td></tr>";

    private static string Button(string href, string text) =>
        $"<p style='margin:20px 0'><a href='{href}' style='background:#f6b40e;color:#2b2100;padding:10px 18px;border-radius:6px;text-decoration:none;font-weight:600'>{E(text)}</a></p>";

    /// <summary>
    /// Encodes by default; callers that embed their own tags pass encode: false and must encode any
    /// user text themselves.
    /// </summary>
    private static string P(string text, bool encode = true) => "<p>" + (encode ? E(text) : text) + "</p>";

    /// <summary>
    /// Null becomes an empty string, so missing values render as nothing.
    /// </summary>
    private static string E(string? text) => WebUtility.HtmlEncode(text ?? string.Empty);
}
