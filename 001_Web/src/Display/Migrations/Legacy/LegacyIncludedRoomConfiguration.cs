/*
 * A single key-value setting of a LegacyIncludedRoom, with both parts stored as strings.
 */
namespace Display.Migrations.Legacy
{
    internal class LegacyIncludedRoomConfiguration
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
