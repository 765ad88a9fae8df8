/*
 * Row type for the AppUser table: a user with a required email and password, language and help
 * settings, belonging to one tenant through TenantId and the Tenant navigation.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("AppUser")]
    internal class AppUserEntity
    {
        public int Id { get; set; }
        [Required]
        public string Email { get; set; }
        [Required]
        public string Password { get; set; }
        public string LanguageCode { get; set; }
        public bool ShowHelp { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
