/*
 * Builds the display model for a booking resource. It fills the base model's seven-day schema and
 * table setup list from the room description. Table setup image links are resolved against the
 * configured server URL, and availability is reported when buffer minutes or an ordering deadline
 * apply.
 */
using System.Linq;
using SyreTor.ViewData;
using RoomMate.Web.Domain;

namespace RoomMate.Web.DataSources.Booking
{
    public class BookingResourceDisplayModel : ResourceDisplayModel
    {
        private readonly string _talleRelServerUrl;

        /// <summary>
        /// Expects the base model to already expose seven day schemas, since indices 0 to 6 are
        /// written directly.
        /// </summary>
        public BookingResourceDisplayModel(RoomDescription description, string talleRelServerUrl) : base(description)
        {
            _talleRelServerUrl = talleRelServerUrl;

            if (description.WeekSchema != null)
            {
                // Index 0 is Monday through index 6 Sunday.
                WeekSchema.DaySchemas[0].Start = description.WeekSchema.MondayStart;
                WeekSchema.DaySchemas[0].End = description.WeekSchema.MondayEnd;
                WeekSchema.DaySchemas[1].Start = description.WeekSchema.TuesdayStart;
                WeekSchema.DaySchemas[1].End = description.WeekSchema.TuesdayEnd;
                WeekSchema.DaySchemas[2].Start = description.WeekSchema.WednesdayStart;
                WeekSchema.DaySchemas[2].End = description.WeekSchema.WednesdayEnd;
                WeekSchema.DaySchemas[3].Start = description.WeekSchema.ThursdayStart;
                WeekSchema.DaySchemas[3].End = description.WeekSchema.ThursdayEnd;
                WeekSchema.DaySchemas[4].Start = description.WeekSchema.FridayStart;
                WeekSchema.DaySchemas[4].End = description.WeekSchema.FridayEnd;
                WeekSchema.DaySchemas[5].Start = description.WeekSchema.SaturdayStart;
                WeekSchema.DaySchemas[5].End = description.WeekSchema.SaturdayEnd;
                WeekSchema.DaySchemas[6].Start = description.WeekSchema.SundayStart;
                WeekSchema.DaySchemas[6].End = description.WeekSchema.SundayEnd;
            }
            if (description.TableSetups != null)
            {
                // Copies id, name, description and image path only; the IsDefault flag is read
                // separately below.
                description.TableSetups.Select(t => new TableSetup{ Id = t.Id, Name = t.Name, Description = t.Description, ImagePath = t.ImagePath}).ForEach(t =>  TableSetups.Add(t));
                // The first setup flagged as default wins; with none flagged, DefaultTableSetupId
                // keeps its base value.
                var defaultTableSetup = description.TableSetups.FirstOrDefault(t => t.IsDefault);
                if (defaultTableSetup != null) DefaultTableSetupId = defaultTableSetup.Id;
            }
        }

        public override string TableSetupUrl(string imagePath)
        {
            return _talleRelServerUrl + "Content/Images/tablesetup/" + imagePath;
        }

        public override string ResourceAttributeString
        {
            // Attributes joined as "A, B, C".
            get { return string.Join(", ", RoomDescription.Attributes); }
        }

        public override bool HasWeekScheme()
        {
            return true;
        }

        public override bool HasAvailability(string orderingDeadlineString)
        {
            // True when either buffer is positive or a deadline string is non-empty; zero buffers
            // with a null or empty deadline give false.
            return RoomDescription.PreMinutes > 0 || RoomDescription.PostMinutes > 0 || !string.IsNullOrEmpty(orderingDeadlineString);
        }
    }
}
