/*
 * Configures and starts the web app. It registers the application and infrastructure services,
 * Identity with roles stored through ApplicationDbContext, and MVC with Razor Pages. Before any
 * request is served, it applies pending migrations and seeds data inside a short-lived scope. It
 * then builds the middleware pipeline. The exception handler wraps everything after it, static
 * files are answered before routing, and authentication runs before authorization.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.FileProviders;
using SalesFollowUp.Application;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Application.Common;
using SalesFollowUp.Domain.Entities;
using SalesFollowUp.Infrastructure;
using SalesFollowUp.Infrastructure.Persistence;
using SalesFollowUp.Web.Infrastructure;

var builder = WebApplication.CreateBuilder(args);

builder.Services.AddApplication();
builder.Services.AddInfrastructure(builder.Configuration);
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<ICurrentUserService, CurrentUserService>();

// With RequireConfirmedAccount false, a newly registered user can sign in straight away without
// confirming the account first.
builder.Services.AddDefaultIdentity<ApplicationUser>(options => options.SignIn.RequireConfirmedAccount = false)
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>();

// Every page needs a signed-in user unless it says otherwise.
builder.Services.AddAuthorization(options =>
    options.FallbackPolicy = new AuthorizationPolicyBuilder().RequireAuthenticatedUser().Build());
builder.Services.AddControllersWithViews();
builder.Services.AddRazorPages();

var app = builder.Build();

// ApplicationDbContext is a scoped service, so it is resolved from its own scope, and the scope is
// disposed once migration and seeding finish.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.Migrate();
    // Seeding runs after Migrate so that it writes into the current schema, and it completes
    // before app.Run starts taking requests.
    await SeedData.RunAsync(scope.ServiceProvider, app.Configuration);
}

// A missing record and another user's record both surface as NotFoundException: answer 404.
app.UseExceptionHandler(new ExceptionHandlerOptions
{
    ExceptionHandlingPath = "/Home/Error",
    StatusCodeSelector = ex => ex is NotFoundException ? StatusCodes.Status404NotFound : StatusCodes.Status500InternalServerError
});
// Static files are served before UseAuthorization, so the fallback policy does not apply to them
// and assets load without a sign-in.
app.UseStaticFiles();
// Serves the installed fullcalendar package under /lib/fullcalendar by reading it straight from
// node_modules under the content root.
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules", "fullcalendar")),
    RequestPath = "/lib/fullcalendar"
});
app.UseRouting();
// Authentication must come before authorization so that the fallback policy sees the signed-in
// user.
app.UseAuthentication();
app.UseAuthorization();

app.MapControllerRoute("default", "{controller=Home}/{action=Index}/{id?}");
app.MapRazorPages();

app.Run();

public partial class Program { }
