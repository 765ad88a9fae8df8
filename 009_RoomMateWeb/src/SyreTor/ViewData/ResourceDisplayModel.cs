/*
 * Prepares a room description for display. The constructor copies name, text, capacity, image path
 * and times from the description and splits PreMinutes and PostMinutes into hours and minutes. It
 * starts with an empty week schema and an empty table-setup list. Several members are virtual and
 * return empty or false here, so the checks built on them stay false unless a subclass overrides
 * them.
 */
using System;
using System.Collections.Generic;
using SyreTor.Models;
using RoomMate.Web.Domain;

namespace SyreTor.ViewData
{
    public class ResourceDisplayModel
    {
        readonly RoomDescription _description;
        public RoomDescription RoomDescription { get { return _description; } }

        public string Name { get; set; }
        public string Description { get; set; }
        public string Capacity { get; set; }
        public string ImagePath { get; set; }

        public int PostHoursPart { get; set; }
        public int PostMinutesPart { get; set; }

        public int PreparationHoursPart { get; set; }
        public int PreparationMinutesPart { get; set; }

        public TimeSpan AvailableTime { get; set; }
        public TimeSpan AvailableBeforeClock { get; set; }

        public ResourceDisplayModel(RoomDescription description)
        {
            // A description is required, because every value below is read from it.
            if (description == null)
                throw new ArgumentNullException("description");

            _description = description;
            Name = description.DisplayName;
            Description = description.Description;
            Capacity = Convert.ToString(description.Capacity);
            ImagePath = description.ImagePath;

            // Integer division and remainder split the minutes: 135 gives 2 hours and 15 minutes.
            // A negative value gives two negative parts, so -75 gives -1 and -15.
            PreparationHoursPart = description.PreMinutes/60;
            PreparationMinutesPart = description.PreMinutes%60;

            PostHoursPart = description.PostMinutes/60;
            PostMinutesPart = description.PostMinutes%60;

            AvailableTime = description.AvailableTime;
            AvailableBeforeClock = description.AvailableBeforeClock;

            // Both are created here and have private setters, so they are never null after
            // construction.
            WeekSchema = new WeekSchemaViewModel();
            TableSetups = new List<TableSetup>();
        }

        public WeekSchemaViewModel WeekSchema { get; private set; }
    
        public IList<TableSetup> TableSetups { get; private set; }

        public int DefaultTableSetupId { get; set; }

        public TimeZoneInfo TimeZoneInfo { get; set; }

        public Language Language { get; set; }

        public virtual string ResourceAttributeString { get { return string.Empty; } }

        public virtual string TableSetupUrl(string imagePath)
        {
            // Prefixes the image path with the tablesetup folder before AppHelper builds the URL.
            return SyreTor.AppHelper.ImageUrl("tablesetup/" + imagePath);
        }

        public bool HasAttributes
        {
            get
            {
                // False in this class, because the base ResourceAttributeString is empty; only an
                // override can make it true.
                return !String.IsNullOrEmpty(ResourceAttributeString);
            }
        }
        public virtual bool HasWeekScheme() { return false; }

        /// <summary>
        /// False until entries are added to the list created in the constructor.
        /// </summary>
        public bool HasTabelSetups { get { return TableSetups != null && TableSetups.Count > 0; } }

        public virtual bool HasAvailability(string orderingDeadlineString) { return false; }

        /// <summary>
        /// If room or meeting space has a detailed description
        /// </summary>
        public bool HasDescription
        {
            get { return !string.IsNullOrEmpty(Description); }
        }

        /// <summary>
        /// If room or meeting space has a capacity
        /// </summary>
        public bool HasCapacity
        {
            get { return !string.IsNullOrEmpty(Capacity); }
        }
    }
}
