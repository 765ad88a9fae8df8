using Microsoft.EntityFrameworkCore.Migrations;

namespace RoomMate.Web.Data.Migrations.SqliteMigrations
{
    public partial class InitialCreate : Microsoft.EntityFrameworkCore.Migrations.Migration
    {

    }
}
