/*
 * Tells each migration whether storage already held data before this migration run started.
 */
namespace RoomMate.Web.Migration
{
    public interface IMigrationContext
    {
        bool ExistingStorage { get; }
    }
}
