namespace RoomMate.Web.DataSources.GoogleApps
{
	using System;
	using System.Linq.Expressions;
	using DataSources.Common;
	using Tallerel;
	using SyreTor.Models;
	using SyreTor.Reflection;
	using Tenancy;
	using Microsoft.Exchange.WebServices.Data;
	using Domain;

	public class GoogleAppsDataSource : IDataSource
	{
		public const String Name = "GoogleApps";

		public string DisplayName { get; } = "GoogleApps";

		public String ProductName
		{
			get { return "Google Apps"; }
		}

		public String AddressIdentifierName
		{
			get { return "Calendar address"; }
		}

		public RoomAtDisplay CreateRoom()
		{
			return new GoogleAppsRoom();
		}

		public RoomAtDisplay ConvertToRoom(EmailAddress emailAddress)
		{
			return new GoogleAppsRoom
			{
				NameInDataSource = emailAddress.Name,
				Address = emailAddress.Address,
				GoogleCalendarId = emailAddress.Id.UniqueId
			};
		}

		public DataSourceConfiguration GetConfiguration(Tenant tenant)
		{
			var configuration = new GoogleAppsConfiguration(tenant);
			configuration.PrincipalEmailAddress = tenant.GetConfigurationValue<String>(cfg => cfg.PrincipalEmailAddress);
			configuration.ServiceAccountEmailAddress = tenant.GetConfigurationValue<String>(cfg => cfg.ServiceAccountEmailAddress);
			configuration.PrivateKeyFileName = tenant.GetConfigurationValue<String>(cfg => cfg.PrivateKeyFileName);
			return configuration;
		}

		public bool HasNativeBacking(Expression<Func<RoomAtDisplay, object>> roomProperty)
		{
			// Members are compared by name, so only the Description property has native backing
			// and every other room property returns false.
			return ReflectionHelper.GetAccessor(roomProperty).Name == ReflectionHelper.GetAccessor<RoomAtDisplay, string>(x => x.Description).Name;
		}
		
		public EmailAddress GetDemoAddress(String roomName)
		{
			// The same hash text goes into both the address and the Id, so a demo room's Id
			// matches its address.
			var emailHash = roomName.GetHashCode().ToString();
			var requestUrlComponents = "tallerel.com_" + emailHash + "@resource.calendar.google.com";
			return new EmailAddress(roomName, requestUrlComponents)
			{
				Id = new ItemId(emailHash)
			};
		}

		public InteractionFeatureSupport GetInteractionFeatureSupport(FolderPermission permission)
		{
			var supports = new InteractionFeatureSupport();

			// Per Google's Calendar ACL definitions
			//   'Make Changes Events' Permission 
			//      Gives you the ability to book a room
			//		Really shouldn't ever be a case where this property is false
			if (permission.CanCreateItems)
			{
				supports.CanBook = true;
			}

			// Per Google's Calendar ACL definitions
			//   'Make Changes AND Mange Sharing' Permission
			//		Gives you the ability to edit event details, including event status. This is the lowest-level access that allow to confirm a booking.
			// This is actually the lowest available permission setting, so it mean's that any access other than 'none' can confirm a booking.
			if (permission.EditItems != PermissionScope.None)
			{
				supports.CanReschedule = true;
				supports.CanConfirm = true;
			}

			return supports;
		}

		/// <summary>
		/// No defaults need adjusting for this data source.
		/// </summary>
		public void AdjustDefaults(RoomDisplayScreen screen)
		{
		}
	}
}
