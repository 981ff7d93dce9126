/*
 * Entity Framework context that combines the Identity schema for ApplicationUser with the sales
 * tables. OnModelCreating adds length limits, required fields and relationships on top of the
 * conventions. The InitialCreate migration follows this model, so any change here also needs a new
 * migration.
 */
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using SalesFollowUp.Application.Abstractions;
using SalesFollowUp.Domain.Entities;

namespace SalesFollowUp.Infrastructure.Persistence;

/// <summary>
/// The SQLite database: the Identity tables plus the leads, follow-ups, history and e-mail log.
/// </summary>
public class ApplicationDbContext : IdentityDbContext<ApplicationUser>, IApplicationDbContext
{
    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : base(options) { }

    /// <summary>
    /// Each property returns Set&lt;T&gt;() when read, so the sets need no setters and no
    /// assignment in the constructor.
    /// </summary>
    public DbSet<Lead> Leads => Set<Lead>();
    public DbSet<FollowUpActivity> FollowUpActivities => Set<FollowUpActivity>();
    public DbSet<FollowUpHistory> FollowUpHistories => Set<FollowUpHistory>();
    public DbSet<NotificationLog> NotificationLogs => Set<NotificationLog>();

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // This must run first, because it configures the Identity tables and keys that the
        // relationships to ApplicationUser below rely on.
        base.OnModelCreating(builder);

        builder.Entity<Lead>(e =>
        {
            e.Property(l => l.CustomerName).HasMaxLength(150).IsRequired();
            e.Property(l => l.Company).HasMaxLength(150);
            e.Property(l => l.Email).HasMaxLength(256);
            e.Property(l => l.Phone).HasMaxLength(30);
            e.Property(l => l.Notes).HasMaxLength(2000);
            e.Ignore(l => l.IsClosed);
            // WithMany() without an argument gives users no collection of leads. SetNull keeps
            // leads when their user is deleted.
            e.HasOne(l => l.AssignedTo).WithMany()
                .HasForeignKey(l => l.AssignedToUserId).OnDelete(DeleteBehavior.SetNull);
        });

        builder.Entity<FollowUpActivity>(e =>
        {
            e.Property(a => a.Notes).HasMaxLength(2000);
            // LeadId is a non-nullable int, which makes this a required relationship. Entity
            // Framework maps that to cascade delete, as the migration shows.
            e.HasOne(a => a.Lead).WithMany(l => l.FollowUpActivities).HasForeignKey(a => a.LeadId);
        });

        builder.Entity<FollowUpHistory>(e =>
        {
            e.Property(h => h.DiscussionNotes).HasMaxLength(4000).IsRequired();
            e.Property(h => h.CustomerResponse).HasMaxLength(2000);
            e.HasOne(h => h.Lead).WithMany().HasForeignKey(h => h.LeadId);
            // An optional link with no delete behaviour set; in the migration this foreign key has
            // no onDelete action.
            e.HasOne(h => h.FollowUpActivity).WithMany().HasForeignKey(h => h.FollowUpActivityId);
            // RecordedByUserId is nullable, so this relationship is optional.
            e.HasOne(h => h.RecordedBy).WithMany().HasForeignKey(h => h.RecordedByUserId);
        });

        builder.Entity<NotificationLog>(e =>
        {
            e.Property(n => n.ErrorMessage).HasMaxLength(1000);
            // HasOne and WithMany without navigations add the foreign keys without adding any
            // properties to NotificationLog.
            e.HasOne<FollowUpActivity>().WithMany().HasForeignKey(n => n.FollowUpActivityId);
            e.HasOne<ApplicationUser>().WithMany().HasForeignKey(n => n.UserId);
        });
    }
}
