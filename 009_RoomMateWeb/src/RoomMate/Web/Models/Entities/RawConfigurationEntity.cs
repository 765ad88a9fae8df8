/*
 * A tenant's key/value setting row, plus a shared invariant-culture pattern, including the UTC
 * offset, for writing points in time as text.
 */
using System;
using System.Globalization;

// Twin of 001_Web/src/Display/Migrations/Legacy/*Entity.cs; columns as in RoomMate/Web/Data/Migrations/SqliteMigrations/StorageContextModelSnapshot.cs
namespace RoomMate.Web.Models.Entities
{
    public class RawConfigurationEntity
    {
        public static String DateTimeOffsetSerializationFormat = "M/d/yyyy" + " h:mm:ss tt" + " zzz";

        /// <summary>
        /// MinValue maps straight to DateTimeOffset.MinValue because casting it takes the machine's
        /// local offset and, east of UTC, would fall before the earliest instant and throw. Other
        /// values get +00:00 when their Kind is Utc, else the local offset.
        /// </summary>
        public static string ConvertToDateTimeOffsetString(DateTime dateTime) => dateTime == DateTime.MinValue ? DateTimeOffset.MinValue.ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture) : ((DateTimeOffset)dateTime).ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture);

        public int Id { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
