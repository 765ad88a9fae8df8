/*
 * Row type for one raw key/value configuration entry of a tenant, with a static helper that turns
 * a DateTime into text in a fixed, invariant-culture format.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Globalization;

namespace Display.Migrations.Legacy
{
    [Table("RawConfiguration")]
    internal class RawConfigurationEntity
    {
        /// <summary>
        /// Month/day/year, then 12-hour time with seconds and AM/PM, then the UTC offset as +hh:mm.
        /// </summary>
        public static String DateTimeOffsetSerializationFormat = "M/d/yyyy" + " h:mm:ss tt" + " zzz";

        /// <summary>
        /// DateTime.MinValue is written as DateTimeOffset.MinValue directly, because converting it
        /// with a local offset east of UTC would fall out of range. Other values use the implicit
        /// conversion, which takes the offset from the DateTime's Kind.
        /// </summary>
        public static string ConvertToDateTimeOffsetString(DateTime dateTime) => dateTime == DateTime.MinValue ? DateTimeOffset.MinValue.ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture) : ((DateTimeOffset)dateTime).ToString(DateTimeOffsetSerializationFormat, CultureInfo.InvariantCulture);

        public int Id { get; set; }
        [Required]
        public string Key { get; set; }
        public string Value { get; set; }
        public int TenantId { get; set; }
        public TenantEntity Tenant { get; set; }
    }
}
