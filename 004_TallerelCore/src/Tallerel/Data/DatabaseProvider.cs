/*
 * Names the two database engines this code tells apart: SQLite and SQL Server.
 */
namespace Tallerel.Data
{
    public enum DatabaseProvider
    {
        Sqlite,
        SqlServer
    }
}
