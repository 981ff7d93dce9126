/*
 * Makes sure the Admin role exists before any user is created, so that AddToRoleAsync can find it.
 * It then walks each Seed:Users entry and skips any e-mail already registered, so running it again
 * changes nothing for existing accounts.
 */
using Microsoft.AspNetCore.Identity;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Web.Infrastructure;

/// <summary>Creates the "Admin" role and each user under Seed:Users that does not exist yet.</summary>
public static class SeedData
{
    public static async Task RunAsync(IServiceProvider services, IConfiguration configuration)
    {
        var roles = services.GetRequiredService<RoleManager<IdentityRole>>();
        if (!await roles.RoleExistsAsync("Admin"))
            await roles.CreateAsync(new IdentityRole("Admin"));

        var users = services.GetRequiredService<UserManager<ApplicationUser>>();
        foreach (var seed in configuration.GetSection("Seed:Users").GetChildren())
        {
            var email = seed["Email"]!;
            if (await users.FindByEmailAsync(email) != null) continue;

            // The e-mail doubles as the user name, FullName falls back to the e-mail, and the
            // e-mail is marked as confirmed from the start.
            var user = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, FullName = seed["FullName"] ?? email };
            var result = await users.CreateAsync(user, seed["Password"]!);
            // A failure, such as a password that breaks the Identity rules, stops the seeding.
            // Users created earlier in the loop remain.
            if (!result.Succeeded)
                throw new InvalidOperationException($"Seeding {email} failed: " + string.Join(" ", result.Errors.Select(e => e.Description)));
            // A missing Admin key reads as false, so the user gets no role.
            if (seed.GetValue<bool>("Admin"))
                await users.AddToRoleAsync(user, "Admin");
        }
    }
}
