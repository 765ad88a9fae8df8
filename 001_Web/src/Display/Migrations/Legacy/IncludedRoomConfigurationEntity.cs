/*
 * Row type for one key/value setting of an included room; its two IncludedRoom columns form the
 * composite foreign key to the IncludedRoom row for that screen and room pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Display.Migrations.Legacy
{
    [Table("IncludedRoomConfiguration")]
    internal class IncludedRoomConfigurationEntity
    {
        public int Id { get; set; }
        [Required]
        public string Key { get; set; }
        public string Value { get; set; }
        public int IncludedRoomRoomAtDisplayId { get; set; }
        public int IncludedRoomDisplayScreenId { get; set; }
        public IncludedRoomEntity IncludedRoom { get; set; }
    }
}
