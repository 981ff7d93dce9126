using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SalesFollowUp.Infrastructure.Persistence;

namespace SalesFollowUp.Tests;

/// <summary>
/// The real program on a temporary SQLite file, in the Development environment, so its seeded
/// admin and member exist; a second member, other@example.com, is added. The reminder pass is off.
/// </summary>
public sealed class WebApp : WebApplicationFactory<Program>
{
    private readonly string _file = Path.Combine(Path.GetTempPath(), $"salesfollowup-{Guid.NewGuid():N}.db");

    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.ConfigureAppConfiguration(config => config.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionStrings:DefaultConnection"] = $"Data Source={_file}",
            ["Reminders:Enabled"] = "false",
            ["Seed:Users:2:Email"] = "other@example.com",
            ["Seed:Users:2:FullName"] = "Olga Other",
            ["Seed:Users:2:Password"] = "Other123!",
        }));

    public async Task<HttpClient> SignInAsync(string email = "member@example.com", string password = "Member123!")
    {
        var client = CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var response = await client.PostFormAsync("/Identity/Account/Login", "/Identity/Account/Login",
            ("Input.Email", email), ("Input.Password", password));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }

    public Task<HttpClient> SignInAdminAsync() => SignInAsync("admin@example.com", "Admin123!");

    /// <summary>Runs work on the database in a scope of its own and saves it.</summary>
    public T Db<T>(Func<ApplicationDbContext, T> work)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        var result = work(db);
        db.SaveChanges();
        return result;
    }

    public string UserId(string email) => Db(db => db.Users.Single(u => u.Email == email).Id);

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        SqliteConnection.ClearAllPools();
        File.Delete(_file);
    }
}

public static class HttpForms
{
    /// <summary>Reads the antiforgery token from the form page, then posts the fields to the url.</summary>
    public static async Task<HttpResponseMessage> PostFormAsync(this HttpClient client, string page, string url,
        params (string Name, string Value)[] fields)
    {
        var html = await client.GetStringAsync(page);
        var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        var form = fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))
            .Append(new("__RequestVerificationToken", token));
        return await client.PostAsync(url, new FormUrlEncodedContent(form));
    }
}
