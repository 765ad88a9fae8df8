/*
 * Declares the demo room names as public static string fields, each tagged with a
 * DemoRoomDescription attribute giving capacity and description text. The static constructor
 * reflects over those fields once to build lookup maps from room name to field name, description
 * and capacity, and to fill AllRooms. The Get methods look up a RoomAtDisplay by its
 * NameInDataSource and return an image file name built from the field name, the description, or
 * the capacity. Unknown rooms give null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SyreTor.Models;

namespace RoomMate.Web.DataSources.Demo
{
    /// <summary>
    /// Exposes a set of fictitious 'room' data sources.
    /// </summary>
    public static class DemoRooms
    {
        [DemoRoomDescription(Capacity = 12, Description = "Location: 2nd floor. AV-equipment: Projector, PC, flip-over, Video Conference, Telephone conference")]
        public static readonly string BoardRoom = "Board room";

        [DemoRoomDescription(Capacity = 100, Description = "Location: 1st floor. AV-equipment: Projector, TV/Video, PC, flip-over")]
        public static readonly string Auditorium = "Auditorium";

        [DemoRoomDescription(Capacity = 10, Description = "Location: 1st floor. AV-equipment: Projector, PC, flip-over")]
        public static readonly string MeetingRoom11 = "Room 1.1";

        [DemoRoomDescription(Capacity = 8, Description = "Location: 1st floor. AV-equipment: Projector, PC, flip-over, video conference")]
        public static readonly string MeetingRoom12 = "Room 1.2";

        [DemoRoomDescription(Capacity = 6, Description = "Location: 1st floor. AV-equipment: Projector, PC, flip-over")]
        public static readonly string MeetingRoom13 = "Room 1.3";

        [DemoRoomDescription(Capacity = 14, Description = "Location: 1st floor. AV-equipment: Projector, PC, flip-over")]
        public static readonly string MeetingRoom14 = "Room 1.4";

        [DemoRoomDescription(Capacity = 8, Description = "Location: 2nd floor. AV-equipment: Projector, PC, flip-over")]
        public static readonly string MeetingRoom21 = "Room 2.1";

        [DemoRoomDescription(Capacity = 6, Description = "Location: 2nd floor. AV-equipment: Projector, PC, flip-over")]
        public static readonly string MeetingRoom22 = "Room 2.2";

        [DemoRoomDescription(Capacity = 20, Description = "Location: 2nd floor. AV-equipment: Projector, PC, flip-over, Video Conference, Telephone Conference")]
        public static readonly string MeetingRoom23 = "Room 2.3";

        [DemoRoomDescription(Capacity = 10, Description = "Location: 2nd floor. AV-equipment: Projector, PC, flip-over.")]
        public static readonly string MeetingRoom24 = "Room 2.4";

        public static readonly IEnumerable<string> AllRooms;

        private static readonly Dictionary<string, string> roomNameToFieldNameMap;
        private static readonly Dictionary<string, string> roomNameToDescriptionMap;
        private static readonly Dictionary<string, int> roomNameToCapacityMap;

        /// <summary>
        /// C# runs the static field initializers before this body, so the room-name fields already
        /// hold their values when reflection reads them.
        /// </summary>
        static DemoRooms()
        {
            roomNameToFieldNameMap = new Dictionary<string, string>();
            roomNameToDescriptionMap = new Dictionary<string, string>();
            roomNameToCapacityMap = new Dictionary<string, int>();
            var allRoomNames = new List<string>();

            //initialize all roomnames with attributes in a singlepass
            var stringDeclarationFields = from field in typeof(DemoRooms).GetFields(BindingFlags.Static | BindingFlags.Public)
                                          where field.FieldType == typeof(string)
                                          select field;

            foreach (var roomNameDefinition in stringDeclarationFields)
            {
                // For a static field the object argument of GetValue is ignored.
                var roomName = (string)roomNameDefinition.GetValue(typeof(DemoRooms));
                // A duplicate room name would overwrite the earlier map entries but still be
                // listed twice in AllRooms.
                roomNameToFieldNameMap[roomName] = roomNameDefinition.Name;
                var descriptionAttribute = (DemoRoomDescriptionAttribute)roomNameDefinition.GetCustomAttributes(typeof(DemoRoomDescriptionAttribute), false)[0];
                roomNameToDescriptionMap[roomName] = descriptionAttribute.Description;
                roomNameToCapacityMap[roomName] = descriptionAttribute.Capacity;
                allRoomNames.Add(roomName);
            }

            AllRooms = allRoomNames;
        }

        /// <summary>
        /// Example: "Room 1.1" maps to field MeetingRoom11 and returns "meetingroom11.jpg".
        /// </summary>
        public static string GetDemoRoomImage(RoomAtDisplay room)
        {
            if (roomNameToFieldNameMap.TryGetValue(room.NameInDataSource, out string fieldName))
            {
                return fieldName.ToLower() + ".jpg";
            }

            return null;
        }

        public static string GetDemoRoomDescription(RoomAtDisplay room)
        {
            // An unknown name leaves desc at null, which is returned.
            roomNameToDescriptionMap.TryGetValue(room.NameInDataSource, out string desc);
            return desc;
        }

        public static int? GetDemoRoomCapacity(RoomAtDisplay room)
        {
            roomNameToCapacityMap.TryGetValue(room.NameInDataSource, out int capacity);
            // An unknown name leaves capacity at 0, and a declared capacity of 0 also maps to
            // null, so null means "no capacity known".
            return capacity > 0 ? capacity : (int?)null;
        }
    }

    /// <summary>
    /// Read only by the DemoRooms static constructor through reflection.
    /// </summary>
    internal class DemoRoomDescriptionAttribute : Attribute
    {
        public string Description { get; set; }
        public int Capacity { get; set; }
    }
}
