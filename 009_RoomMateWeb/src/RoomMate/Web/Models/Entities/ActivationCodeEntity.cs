// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    /// <summary>
    /// One row per activation code, storing only its key and the code text.
    /// </summary>
    public class ActivationCodeEntity
    {
        public int Id { get; set; }
        public string Value { get; set; }
    }
}
