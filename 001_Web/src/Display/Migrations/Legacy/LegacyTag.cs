/*
 * A tag of a display screen, held in LegacyDisplayScreen.Tags.
 */
namespace Display.Migrations.Legacy
{
    internal class LegacyTag
    {
        public string Origin { get; set; }
        public string Name { get; set; }
    }
}
