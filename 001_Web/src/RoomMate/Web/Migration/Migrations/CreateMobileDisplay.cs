/*
 * Migration 12 adds a Mobile Display screen. It uses the first existing display screen as a
 * template for the remaining settings, or an empty shape when there is none, and creates the
 * DisplayScreen collection if it is missing.
 */
using System.Linq;
using Tallerel;

namespace RoomMate.Web.Migration.Migrations
{
    [Migration(12)]
    public class CreateMobileDisplay : MigrationBase
    {
        public override void Up()
        {
            int screenId = 1;
            var displayScreens = new System.Collections.Generic.List<DisplayScreenShape>();
            if (Storage.Exists("DisplayScreen"))
            {
                displayScreens.AddRange(Storage.ReadCollection<DisplayScreenShape>("DisplayScreen"));
                // The new Id is one past the largest; screens with Ids 1, 2 and 4 give Id 5.
                if (displayScreens.Count>0)
                    screenId = displayScreens.Max(x => x.Id)+1;
            }
            // Only this in-memory object is changed, and it is then written as a new item;
            // TimeFormat and DateFormat carry over from the template.
            var displayScreen = displayScreens.FirstOrDefault() ?? new DisplayScreenShape();
            displayScreen.Id = screenId;
            displayScreen.Name = "Mobile Display";
            if(string.IsNullOrEmpty(displayScreen.TimeZoneId))
                displayScreen.TimeZoneId = TimeZoneInfoHelper.Local.Id;
            // Language 1 is English, which migration 1 seeds.
            if(displayScreen.LanguageId==0)
                displayScreen.LanguageId=1;
            displayScreen.Style = "Black";
            displayScreen.CustomStyle = string.Empty;

            // MobileDisplayScreen is the same type name that later migrations compare the type
            // attribute against.
            if (Storage.Exists("DisplayScreen"))
                Storage.AddCollectionItem("DisplayScreen", displayScreen, "MobileDisplayScreen");
            else
                Storage.AddCollection("DisplayScreen", new[] { displayScreen },"MobileDisplayScreen");
        }

        private class DisplayScreenShape
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public string TimeZoneId { get; set; }
            public string TimeFormat { get; set; }
            public string DateFormat { get; set; }
            public string Style { get; set; }
            public string CustomStyle { get; set; }
            public int LanguageId { get; set; }

        }
    }
}
