// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    /// <summary>
    /// A stored user login: email, password value, language code and whether help is shown.
    /// TenantId and the Tenant reference tie it to its tenant.
    /// </summary>
    public class AppUserEntity
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowHelp { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
