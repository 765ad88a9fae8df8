/*
 * Row of the TenantApplicationMessage table: an Id key and one required message text.
 */
namespace Display.Migrations.Legacy
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("TenantApplicationMessage")]
    internal class TenantApplicationMessageEntity
    {
        public int Id { get; set; }

        [Required]
        public string Text { get; set; }
    }
}
