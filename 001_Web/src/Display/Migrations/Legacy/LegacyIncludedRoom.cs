/*
 * One included room of a display screen: an Id plus key-value configuration entries.
 */
namespace Display.Migrations.Legacy
{
    using System.Collections.Generic;

    internal class LegacyIncludedRoom
    {
        public int Id { get; set; }

        public List<LegacyIncludedRoomConfiguration> Configurations { get; set; }
    }
}
