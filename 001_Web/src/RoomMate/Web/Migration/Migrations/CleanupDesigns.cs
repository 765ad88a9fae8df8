/*
 * Migration 16 remaps display screen designs: a White or NestorAuto custom style becomes a
 * matching Style with custom style Base, and the City, Windmill, Chalkboard and Zen styles become
 * Black.
 */
namespace RoomMate.Web.Migration.Migrations
{
    [Migration(16)]
    public class CleanupDesigns : MigrationBase
    {
        public override void Up()
        {
            if(!Storage.Exists("DisplayScreen"))
                return;


            // Style must change before CustomStyle because both filters test CustomStyle; setting
            // CustomStyle to Base first would leave no screen matching the Style change.
            Storage.ChangePropertyValue<DisplayScreenCustomShape, string>("DisplayScreen", "Style", "White-landscape", d => d.CustomStyle == "White");
            Storage.ChangePropertyValue<DisplayScreenCustomShape, string>("DisplayScreen", "CustomStyle", "Base", d => d.CustomStyle == "White");

            Storage.ChangePropertyValue<DisplayScreenCustomShape, string>("DisplayScreen", "Style", "NestorAuto", d => d.CustomStyle == "NestorAuto");
            Storage.ChangePropertyValue<DisplayScreenCustomShape, string>("DisplayScreen", "CustomStyle", "Base", d => d.CustomStyle == "NestorAuto");


            Storage.ChangePropertyValue<DisplayScreenShape, string>("DisplayScreen", "Style", "Black", d =>
                d.Style == "City"
                || d.Style == "Windmill"
                || d.Style == "Chalkboard"
                || d.Style == "Zen");

        }

        /// <summary>
        /// Each shape reads only the one property its filter tests.
        /// </summary>
        private class DisplayScreenShape
        {
            public string Style { get; set; }
        }

        private class DisplayScreenCustomShape
        {
            public string CustomStyle { get; set; }
        }
    }
}
