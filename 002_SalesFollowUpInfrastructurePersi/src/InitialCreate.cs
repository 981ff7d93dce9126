using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace SalesFollowUp.Infrastructure.Persistence.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
    }
}
