/*
 * Maps data source display names to new data source instances.
 */
using System.Collections.Generic;
using RoomMate.Web.DataSources.Booking;
using RoomMate.Web.DataSources.Cobot;
using RoomMate.Web.DataSources.Exchange;
using RoomMate.Web.DataSources.GoogleApps;
using RoomMate.Web.DataSources.Xml;

namespace RoomMate.Web.Domain
{
	public static class DataSourceFunctions
	{
		/// <summary>
		/// Returns the five names that ParseFromDisplayName accepts, in the same order as its
		/// cases.
		/// </summary>
		public static List<string> GetDataSourceNames()
		{
			return new List<string>() {
				"Exchange",
				"Booking",
				"GoogleApps",
				"Xml",
				"Cobot"
			};
		}

		public static IDataSource ParseFromDisplayName(this string displayName)
		{
            // Matching is exact and case-sensitive, so "exchange" is rejected. Each call returns a
            // new instance, and any other string, null included, throws NotSupportedException.
            switch (displayName)
            {
                case "Exchange":
                    return new ExchangeDataSource();
                case "Booking":
                    return new BookingDataSource();
                case "GoogleApps":
                    return new GoogleAppsDataSource();
                case "Xml":
                    return new XmlDataSource();
                case "Cobot":
                    return new CobotDataSource();
                default:
                    throw new System.NotSupportedException("No such DataSource: " + displayName);
            }
		}
	}
}
