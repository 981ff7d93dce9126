/*
 * Builds the initial SQLite schema for the Identity tables and the sales tables, and removes it
 * again. Up creates each principal table before the tables whose foreign keys point at it, then
 * adds the indexes. Down drops dependent tables first and principal tables last, so no foreign key
 * is ever left pointing at a table that is gone. Enums and booleans are stored as INTEGER, and
 * DateTime and DateTimeOffset values as TEXT. The columns, lengths and delete rules follow the
 * ApplicationDbContext model, so a change there needs a new migration rather than an edit here
 * once this one has run.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SalesFollowUp.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Roles are created first because AspNetRoleClaims and AspNetUserRoles reference them.
            migrationBuilder.CreateTable(
                name: "AspNetRoles",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Text primary key with no autoincrement; Identity supplies the id value.
                    table.PrimaryKey("PK_AspNetRoles", x => x.Id);
                });

            // Holds the ApplicationUser additions, FullName through LastDigestSentOn, beside the
            // standard Identity columns. FullName is required but has no length limit.
            migrationBuilder.CreateTable(
                name: "AspNetUsers",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    FullName = table.Column<string>(type: "TEXT", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false),
                    EmailRemindersEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    ReminderMinutesBefore = table.Column<int>(type: "INTEGER", nullable: false),
                    DailyDigestEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    DailyDigestHour = table.Column<int>(type: "INTEGER", nullable: false),
                    LastDigestSentOn = table.Column<DateTime>(type: "TEXT", nullable: true),
                    UserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedUserName = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    NormalizedEmail = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    EmailConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    PasswordHash = table.Column<string>(type: "TEXT", nullable: true),
                    SecurityStamp = table.Column<string>(type: "TEXT", nullable: true),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumber = table.Column<string>(type: "TEXT", nullable: true),
                    PhoneNumberConfirmed = table.Column<bool>(type: "INTEGER", nullable: false),
                    TwoFactorEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    LockoutEnd = table.Column<DateTimeOffset>(type: "TEXT", nullable: true),
                    LockoutEnabled = table.Column<bool>(type: "INTEGER", nullable: false),
                    AccessFailedCount = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // This string key is what every user foreign key in the schema refers to.
                    table.PrimaryKey("PK_AspNetUsers", x => x.Id);
                });

            // Claims attached to a role, one row for each claim.
            migrationBuilder.CreateTable(
                name: "AspNetRoleClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Integer key that SQLite assigns on insert, so the same claim type and value
                    // can repeat for a role.
                    table.PrimaryKey("PK_AspNetRoleClaims", x => x.Id);
                    // Cascade: deleting a role also removes its claims.
                    table.ForeignKey(
                        name: "FK_AspNetRoleClaims_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Claims for each user; same shape as the role claims, but keyed to a user.
            migrationBuilder.CreateTable(
                name: "AspNetUserClaims",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    ClaimType = table.Column<string>(type: "TEXT", nullable: true),
                    ClaimValue = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Integer key that SQLite assigns on insert.
                    table.PrimaryKey("PK_AspNetUserClaims", x => x.Id);
                    // Cascade: deleting a user also removes its claims.
                    table.ForeignKey(
                        name: "FK_AspNetUserClaims_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // External sign-in links; LoginProvider and ProviderKey are each capped at 128
            // characters.
            migrationBuilder.CreateTable(
                name: "AspNetUserLogins",
                columns: table => new
                {
                    LoginProvider = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ProviderKey = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    ProviderDisplayName = table.Column<string>(type: "TEXT", nullable: true),
                    UserId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Composite key: one row per provider and provider key, so the same external
                    // login cannot be linked to two users.
                    table.PrimaryKey("PK_AspNetUserLogins", x => new { x.LoginProvider, x.ProviderKey });
                    // Cascade: deleting a user also removes its external logins.
                    table.ForeignKey(
                        name: "FK_AspNetUserLogins_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Join table for the many-to-many link between users and roles. It can only be created
            // after both AspNetUsers and AspNetRoles exist.
            migrationBuilder.CreateTable(
                name: "AspNetUserRoles",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    RoleId = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key (UserId, RoleId) stops a user from being added to the same
                    // role twice. SeedData's AddToRoleAsync writes its rows here.
                    table.PrimaryKey("PK_AspNetUserRoles", x => new { x.UserId, x.RoleId });
                    // Deleting a role removes every membership in it.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetRoles_RoleId",
                        column: x => x.RoleId,
                        principalTable: "AspNetRoles",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a user removes all of that user's memberships too.
                    table.ForeignKey(
                        name: "FK_AspNetUserRoles_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Tokens stored for each user, keyed by provider and token name; Value holds the token
            // text.
            migrationBuilder.CreateTable(
                name: "AspNetUserTokens",
                columns: table => new
                {
                    UserId = table.Column<string>(type: "TEXT", nullable: false),
                    LoginProvider = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 128, nullable: false),
                    Value = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The three-part key allows only one value for each user, provider and name.
                    table.PrimaryKey("PK_AspNetUserTokens", x => new { x.UserId, x.LoginProvider, x.Name });
                    // Cascade: a user's tokens are deleted along with the user.
                    table.ForeignKey(
                        name: "FK_AspNetUserTokens_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // The sales tables start here. Leads comes first because follow-ups and history both
            // reference it. Source and Status hold the integer values of their enums.
            migrationBuilder.CreateTable(
                name: "Leads",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    CustomerName = table.Column<string>(type: "TEXT", maxLength: 150, nullable: false),
                    Company = table.Column<string>(type: "TEXT", maxLength: 150, nullable: true),
                    Email = table.Column<string>(type: "TEXT", maxLength: 256, nullable: true),
                    Phone = table.Column<string>(type: "TEXT", maxLength: 30, nullable: true),
                    Source = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    AssignedToUserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Integer key that SQLite assigns on insert. FollowUpActivities.LeadId and
                    // FollowUpHistories.LeadId point at it.
                    table.PrimaryKey("PK_Leads", x => x.Id);
                    // When a user row is deleted, the database sets AssignedToUserId on that
                    // user's leads to null and keeps the leads.
                    table.ForeignKey(
                        name: "FK_Leads_AspNetUsers_AssignedToUserId",
                        column: x => x.AssignedToUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.SetNull);
                });

            // Follow-ups belong to a lead. Method, Priority and Status are enum integers, so a
            // Status of 0 means Pending. CreatedByUserId has no foreign key.
            migrationBuilder.CreateTable(
                name: "FollowUpActivities",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LeadId = table.Column<int>(type: "INTEGER", nullable: false),
                    ScheduledAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Method = table.Column<int>(type: "INTEGER", nullable: false),
                    Priority = table.Column<int>(type: "INTEGER", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    Notes = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    CreatedByUserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CompletedAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ReminderSentAt = table.Column<DateTime>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Integer key that history rows and notification rows may refer to.
                    table.PrimaryKey("PK_FollowUpActivities", x => x.Id);
                    // Cascade: deleting a lead also deletes its scheduled follow-ups.
                    table.ForeignKey(
                        name: "FK_FollowUpActivities_Leads_LeadId",
                        column: x => x.LeadId,
                        principalTable: "Leads",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // History rows reference Leads, FollowUpActivities and AspNetUsers, so this table is
            // created after all three.
            migrationBuilder.CreateTable(
                name: "FollowUpHistories",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    LeadId = table.Column<int>(type: "INTEGER", nullable: false),
                    FollowUpActivityId = table.Column<int>(type: "INTEGER", nullable: true),
                    InteractionDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Method = table.Column<int>(type: "INTEGER", nullable: false),
                    DiscussionNotes = table.Column<string>(type: "TEXT", maxLength: 4000, nullable: false),
                    CustomerResponse = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    StatusBefore = table.Column<int>(type: "INTEGER", nullable: false),
                    StatusAfter = table.Column<int>(type: "INTEGER", nullable: false),
                    RecordedByUserId = table.Column<string>(type: "TEXT", nullable: true),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Integer key that SQLite assigns on insert.
                    table.PrimaryKey("PK_FollowUpHistories", x => x.Id);
                    // No onDelete is set, so the database takes no action here. A user still named
                    // by history rows cannot be removed until those rows stop pointing at it.
                    table.ForeignKey(
                        name: "FK_FollowUpHistories_AspNetUsers_RecordedByUserId",
                        column: x => x.RecordedByUserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // The same rule holds for the optional follow-up link: the database neither
                    // clears nor deletes history rows when their follow-up goes.
                    table.ForeignKey(
                        name: "FK_FollowUpHistories_FollowUpActivities_FollowUpActivityId",
                        column: x => x.FollowUpActivityId,
                        principalTable: "FollowUpActivities",
                        principalColumn: "Id");
                    // Cascade: deleting a lead also deletes its history.
                    table.ForeignKey(
                        name: "FK_FollowUpHistories_Leads_LeadId",
                        column: x => x.LeadId,
                        principalTable: "Leads",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Log of e-mail attempts. Recipient and Subject are required but have no length limit,
            // and Success is stored as 0 or 1.
            migrationBuilder.CreateTable(
                name: "NotificationLogs",
                columns: table => new
                {
                    Id = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    UserId = table.Column<string>(type: "TEXT", nullable: true),
                    FollowUpActivityId = table.Column<int>(type: "INTEGER", nullable: true),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Recipient = table.Column<string>(type: "TEXT", nullable: false),
                    Subject = table.Column<string>(type: "TEXT", nullable: false),
                    Success = table.Column<bool>(type: "INTEGER", nullable: false),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    SentAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Integer key that SQLite assigns on insert.
                    table.PrimaryKey("PK_NotificationLogs", x => x.Id);
                    // Optional link to a user with no delete action, as in the history table.
                    table.ForeignKey(
                        name: "FK_NotificationLogs_AspNetUsers_UserId",
                        column: x => x.UserId,
                        principalTable: "AspNetUsers",
                        principalColumn: "Id");
                    // Optional link to a follow-up, also with no delete action.
                    table.ForeignKey(
                        name: "FK_NotificationLogs_FollowUpActivities_FollowUpActivityId",
                        column: x => x.FollowUpActivityId,
                        principalTable: "FollowUpActivities",
                        principalColumn: "Id");
                });

            // The indexes on foreign key columns serve joins and the lookups made when a
            // referenced row is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetRoleClaims_RoleId",
                table: "AspNetRoleClaims",
                column: "RoleId");

            // Unique on NormalizedName, so two roles whose names normalize to the same value
            // cannot both exist. SQLite treats NULLs as distinct, so several null names are still
            // allowed.
            migrationBuilder.CreateIndex(
                name: "RoleNameIndex",
                table: "AspNetRoles",
                column: "NormalizedName",
                unique: true);

            // Index for looking up a user's claims.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserClaims_UserId",
                table: "AspNetUserClaims",
                column: "UserId");

            // Index for finding a user's external logins; the primary key starts with
            // LoginProvider, so it cannot serve this lookup.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserLogins_UserId",
                table: "AspNetUserLogins",
                column: "UserId");

            // Index on RoleId; lookups by UserId already use the first column of the composite
            // key.
            migrationBuilder.CreateIndex(
                name: "IX_AspNetUserRoles_RoleId",
                table: "AspNetUserRoles",
                column: "RoleId");

            // EmailIndex is not unique, so the database allows two accounts with the same
            // normalized e-mail. SeedData's FindByEmailAsync check is what stops it seeding a
            // duplicate.
            migrationBuilder.CreateIndex(
                name: "EmailIndex",
                table: "AspNetUsers",
                column: "NormalizedEmail");

            // User names are unique after normalization. SeedData sets UserName to the e-mail, so
            // a seeded e-mail can appear only once.
            migrationBuilder.CreateIndex(
                name: "UserNameIndex",
                table: "AspNetUsers",
                column: "NormalizedUserName",
                unique: true);

            // Index for loading the follow-ups of a lead.
            migrationBuilder.CreateIndex(
                name: "IX_FollowUpActivities_LeadId",
                table: "FollowUpActivities",
                column: "LeadId");

            // Index for finding the history rows linked to a follow-up.
            migrationBuilder.CreateIndex(
                name: "IX_FollowUpHistories_FollowUpActivityId",
                table: "FollowUpHistories",
                column: "FollowUpActivityId");

            // Index for listing the history of a lead.
            migrationBuilder.CreateIndex(
                name: "IX_FollowUpHistories_LeadId",
                table: "FollowUpHistories",
                column: "LeadId");

            // Index for finding the history recorded by a user.
            migrationBuilder.CreateIndex(
                name: "IX_FollowUpHistories_RecordedByUserId",
                table: "FollowUpHistories",
                column: "RecordedByUserId");

            // Index for filtering leads by assigned user and for the SetNull update made when a
            // user is deleted.
            migrationBuilder.CreateIndex(
                name: "IX_Leads_AssignedToUserId",
                table: "Leads",
                column: "AssignedToUserId");

            // Index for finding the e-mails sent about a follow-up.
            migrationBuilder.CreateIndex(
                name: "IX_NotificationLogs_FollowUpActivityId",
                table: "NotificationLogs",
                column: "FollowUpActivityId");

            // Index for listing a user's notification log.
            migrationBuilder.CreateIndex(
                name: "IX_NotificationLogs_UserId",
                table: "NotificationLogs",
                column: "UserId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down drops tables in reverse dependency order. The claim, login, role-link and token
            // tables go first because they reference users and roles.
            migrationBuilder.DropTable(
                name: "AspNetRoleClaims");

            // User claims depend only on AspNetUsers.
            migrationBuilder.DropTable(
                name: "AspNetUserClaims");

            // External logins depend only on AspNetUsers.
            migrationBuilder.DropTable(
                name: "AspNetUserLogins");

            // The role-link table must be gone before either AspNetRoles or AspNetUsers is
            // dropped.
            migrationBuilder.DropTable(
                name: "AspNetUserRoles");

            // Tokens depend only on AspNetUsers.
            migrationBuilder.DropTable(
                name: "AspNetUserTokens");

            // History references leads, follow-ups and users, so it is dropped before any of them.
            migrationBuilder.DropTable(
                name: "FollowUpHistories");

            // NotificationLogs references users and follow-ups, so it must be dropped before both.
            migrationBuilder.DropTable(
                name: "NotificationLogs");

            // AspNetRoles can be dropped once AspNetRoleClaims and AspNetUserRoles are gone.
            migrationBuilder.DropTable(
                name: "AspNetRoles");

            // Follow-ups are dropped after the history and log tables that point at them.
            migrationBuilder.DropTable(
                name: "FollowUpActivities");

            // Leads is dropped after its follow-ups and its history.
            migrationBuilder.DropTable(
                name: "Leads");

            // Users go last, because leads, history, logs and the Identity tables all referenced
            // them.
            migrationBuilder.DropTable(
                name: "AspNetUsers");
        }
    }
}
