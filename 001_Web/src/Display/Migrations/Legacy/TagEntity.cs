/*
 * Entity Framework row in the Tag table for one display screen tag. Origin and Name are required
 * columns, and DisplayScreenId with DisplayScreen form the link to its screen.
 */
namespace Display.Migrations.Legacy
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("Tag")]
    internal class TagEntity
    {
        public int Id { get; set; }

        [Required]
        public string Origin { get; set; }

        [Required]
        public string Name { get; set; }

        public int DisplayScreenId { get; set; }
        public DisplayScreenEntity DisplayScreen { get; set; }
    }
}
