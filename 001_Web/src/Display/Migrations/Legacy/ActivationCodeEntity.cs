/*
 * Entity Framework row type for the ActivationCode table, holding a generated integer key and a
 * required string value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("ActivationCode")]
    internal class ActivationCodeEntity
    {
        public int Id { get; set; }
        [Required]
        public string Value { get; set; }
    }
}
