/*
 * Models a room mailbox's calendar processing settings as wrapper properties and moves them
 * between this object and the calendar's "Calendar" user configuration dictionary. Bind reads the
 * folder's Editor permissions and creation time, fills each known dictionary key into its property
 * through a key map the static constructor builds once, and resolves the three address lists.
 * Update writes only explicitly specified values back and creates the user configuration when none
 * exists. GetSupportedCalendarConfiguration supplies a reference set whose specified values drive
 * both the incompatibility report and ApplySpecifiedSettingsTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Exchange.WebServices.Data;
using EmailAddress = Microsoft.Exchange.WebServices.Data.EmailAddress;
using ExchangeWebServicesAbstractions;
using ExchangeWebServicesAbstractions.Helpers;
using Tallerel;

namespace CalteRo
{
    public class RoomCalendarConfiguration
    {
        /// <summary>
        /// Null only for instances from GetSupportedCalendarConfiguration; Update refuses to run
        /// without it.
        /// </summary>
        private readonly string _calendarSmtpAddress;
        /// <summary>
        /// Maps dictionary keys to properties for Bind. A property's key is its
        /// CalendarUserConfigurationKey value when present and its name otherwise, so BookInPolicy
        /// is found under BookInPolicyLegDN.
        /// </summary>
        private static readonly Dictionary<string, PropertyInfo> KnownConfigurationKeyProperties;

        static RoomCalendarConfiguration()
        {
            KnownConfigurationKeyProperties = new Dictionary<String, PropertyInfo>();

            foreach (var info in typeof(RoomCalendarConfiguration).GetProperties())
            {
                var attribute = info.GetCustomAttributes(typeof(CalendarUserConfigurationKeyAttribute), false)
                    .Cast<CalendarUserConfigurationKeyAttribute>().SingleOrDefault();
                var key = attribute == null ? info.Name : attribute.Key;

                // ResourceDelegates is filled from folder permissions, not from the dictionary, so
                // a dictionary entry with that name is treated as unknown.
                if (key == nameof(ResourceDelegates))
                    continue;

                KnownConfigurationKeyProperties[key] = info;
            }
        }


        private RoomCalendarConfiguration(string calendarSmtpAddress, CalendarFolderBase calendarFolder)
        {
            _calendarSmtpAddress = calendarSmtpAddress;

            // All settings start unspecified with the defaults below. Only Bind, the implicit
            // conversions or explicit assignment mark them specified.
            AllBookInPolicy = new CalendarConfigurationValue<bool>(true);

            var calendarCreationDate = default(DateTime);
            // With no folder or no creation-time property, the date stays at DateTime.MinValue,
            // which keeps the AutoUpdate default below.
            calendarFolder?.TryGetProperty(ExtendedProperties.PidTagCreationTime, out calendarCreationDate);

            // Work around a bug in Exchange online and 'Automatically accept meetings and cancellations' mode
            // EWS doesn't correctly report added meeting requests, which we track to make allow/deny decisions
            // See: https://techcommunity.microsoft.com/t5/Exchange-Team-Blog/How-to-manage-resources-with-Exchange-Web-Services/ba-p/602285
            // 'NOTE: Because of a bug in Exchange Online that was fixed in November 2018, due to an error in the AutoUpdate implementation EWS does not correctly report on removed meeting requests or added meeting requests if a room or equipment resource is set up to run meeting requests through the AutoAccept processing agents. Due to this, Outlook will end up in an infinite “processing” sequence leading to a high amount of unnecessary Egress Network bandwidth consumption and a high amount of EWS call traffic.'
            var exchangeOnline = calendarFolder != null && calendarFolder.Service.IsExchangeOnline();
            // AutoAccept becomes the default only when IsExchangeOnline() reports true and the
            // folder was created after the cutoff in the condition. Every other case defaults to
            // AutoUpdate, including the null folder used by GetSupportedCalendarConfiguration.
            var automateProcessing = CalendarProcessing.AutoUpdate;
            if (exchangeOnline && calendarCreationDate > new DateTime(2018, 11, 15, 0, 0, 0, DateTimeKind.Utc))
                automateProcessing = CalendarProcessing.AutoAccept;

            AutomateProcessing = new CalendarConfigurationValue<CalendarProcessing>(automateProcessing);

            AllRequestInPolicy = new CalendarConfigurationValue<bool>(false);
            AllRequestOutOfPolicy = new CalendarConfigurationValue<bool>(false);
            AddAdditionalResponse = new CalendarConfigurationValue<bool>(false);
            AdditionalResponse = new CalendarConfigurationValue<string>(string.Empty);
            AddNewRequestsTentatively = new CalendarConfigurationValue<bool>(true);
            AllowConflicts = new CalendarConfigurationValue<bool>(false);
            // The booking window defaults to 180 days, and the maximum duration to 1440 minutes,
            // which is 24 hours.
            BookingWindowInDays = new CalendarConfigurationValue<int>(180);
            MaximumDurationInMinutes = new CalendarConfigurationValue<int>(1440);
            AllowRecurringMeetings = new CalendarConfigurationValue<bool>(true);
            EnforceSchedulingHorizon = new CalendarConfigurationValue<bool>(true);
            ScheduleOnlyDuringWorkHours = new CalendarConfigurationValue<bool>(false);
            ConflictPercentageAllowed = new CalendarConfigurationValue<int>(0);
            MaximumConflictInstances = new CalendarConfigurationValue<int>(0);
            ForwardRequestsToDelegates = new CalendarConfigurationValue<bool>(true);
            DeleteAttachments = new CalendarConfigurationValue<bool>(true);
            DeleteComments = new CalendarConfigurationValue<bool>(true);
            RemovePrivateProperty = new CalendarConfigurationValue<bool>(true);
            DeleteSubject = new CalendarConfigurationValue<bool>(true);
            AddOrganizerToSubject = new CalendarConfigurationValue<bool>(true);
            DeleteNonCalendarItems = new CalendarConfigurationValue<bool>(true);
            TentativePendingApproval = new CalendarConfigurationValue<bool>(true);
            EnableResponseDetails = new CalendarConfigurationValue<bool>(true);
            OrganizerInfo = new CalendarConfigurationValue<bool>(true);

            // The three address settings start as empty, unresolved lists, and Bind resolves them.
            ResourceDelegates = new ResourceDelegatesCalendarConfigurationValue();
            RequestOutOfPolicy = new AddressesCalendarConfigurationValue();
            BookInPolicy = new AddressesCalendarConfigurationValue();
            RequestInPolicy = new AddressesCalendarConfigurationValue();

            // Configuration settings added for Microsoft Exchange Online
            RemoveOldMeetingMessages = new CalendarConfigurationValue<bool>(true);
            AddNewRequestsTentatively = new CalendarConfigurationValue<bool>(true);
            ProcessExternalMeetingMessages = new CalendarConfigurationValue<bool>(false);
            RemoveForwardedMeetingNotifications = new CalendarConfigurationValue<bool>(false);

        }

        public CalendarConfigurationValue<bool> AddAdditionalResponse { get; set; }
        public CalendarConfigurationValue<string> AdditionalResponse { get; set; }
        public CalendarConfigurationValue<bool> AddNewRequestsTentatively { get; set; }
        public CalendarConfigurationValue<bool> AddOrganizerToSubject { get; set; }

        /// <summary>
        /// Specifies whether <see cref="BookInPolicy"/> is set to approve all requests.
        /// </summary>
        public CalendarConfigurationValue<bool> AllBookInPolicy { get; set; }
        public CalendarConfigurationValue<bool> AllowConflicts { get; set; }
        public CalendarConfigurationValue<bool> AllowRecurringMeetings { get; set; }

        /// <summary>
        /// Specifies whether <see cref="BookInPolicy"/> & <see cref="RequestInPolicy"/> are set to approve all requests.
        /// </summary>
        public CalendarConfigurationValue<bool> AllRequestInPolicy { get; set; }
        public CalendarConfigurationValue<bool> AllRequestOutOfPolicy { get; set; }
        public CalendarConfigurationValue<CalendarProcessing> AutomateProcessing { get; set; }
        public CalendarConfigurationValue<int> BookingWindowInDays { get; set; }

        /// <summary>
        /// Read and written under this key rather than the property name. Bind resolves the stored
        /// strings into mailboxes.
        /// </summary>
        [CalendarUserConfigurationKey("BookInPolicyLegDN")]
        public AddressesCalendarConfigurationValue BookInPolicy { get; set; }
        public CalendarConfigurationValue<int> ConflictPercentageAllowed { get; set; }
        public CalendarConfigurationValue<bool> DeleteAttachments { get; set; }
        public CalendarConfigurationValue<bool> DeleteComments { get; set; }
        public CalendarConfigurationValue<bool> DeleteNonCalendarItems { get; set; }
        public CalendarConfigurationValue<bool> DeleteSubject { get; set; }
        public CalendarConfigurationValue<bool> EnableResponseDetails { get; set; }
        public CalendarConfigurationValue<bool> EnforceSchedulingHorizon { get; set; }
        public CalendarConfigurationValue<bool> ForwardRequestsToDelegates { get; set; }
        public CalendarConfigurationValue<int> MaximumConflictInstances { get; set; }
        public CalendarConfigurationValue<int> MaximumDurationInMinutes { get; set; }
        public CalendarConfigurationValue<bool> OrganizerInfo { get; set; }

        public CalendarConfigurationValue<bool> ProcessExternalMeetingMessages { get; set; }
        public CalendarConfigurationValue<bool> RemoveForwardedMeetingNotifications { get; set; }
        public CalendarConfigurationValue<bool> RemoveOldMeetingMessages { get; set; }
        public CalendarConfigurationValue<bool> RemovePrivateProperty { get; set; }

        [CalendarUserConfigurationKey("RequestInPolicyLegDN")]
        public AddressesCalendarConfigurationValue RequestInPolicy { get; set; }

        [CalendarUserConfigurationKey("RequestOutOfPolicyLegDN")]
        public AddressesCalendarConfigurationValue RequestOutOfPolicy { get; set; }

        /// <summary>
        /// Not actually part of the CalendarUserConfiguration object, but accessed via the Calendar folder's Permissions collection.
        /// </summary>
        [NonCalendarUserConfigurationKey]
        public ResourceDelegatesCalendarConfigurationValue ResourceDelegates { get; set; }

        public CalendarConfigurationValue<bool> ScheduleOnlyDuringWorkHours { get; set; }
        public CalendarConfigurationValue<bool> TentativePendingApproval { get; set; }

        /// <summary>
        /// Reads or creates the calendar's user configuration, writes every specified setting into
        /// its dictionary, then persists it.
        /// </summary>
        public void Update(ExchangeBaseService service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));

            if (_calendarSmtpAddress == null)
                throw new InvalidOperationException("Cannot update room calendar configuration as no SMTP address has been specified");

            var calendarId = new FolderId(WellKnownFolderName.Calendar, _calendarSmtpAddress);

            // A missing configuration (ErrorItemNotFound) leads to a new, empty one. Other service
            // errors propagate.
            var userConfiguration = BindToUserConfiguration(service, calendarId) ?? service.CreateUserConfiguration();
            UpdateUserConfigurationDictionary(userConfiguration.Dictionary);

            // A newly created configuration has no ItemId yet, so it must be saved into the room's
            // calendar folder under the name "Calendar". An existing one is updated in place.
            if (userConfiguration.ItemId == null)
            {
                userConfiguration.Save("Calendar", new FolderId(WellKnownFolderName.Calendar, _calendarSmtpAddress));
            }
            else
            {
                userConfiguration.Update();
            }
        }

        /// <summary>
        /// Writes each setting under the same key Bind reads it from. Properties marked
        /// NonCalendarUserConfigurationKey with no explicit key are skipped, which keeps
        /// ResourceDelegates, whose write throws, out of the loop. Unspecified settings leave their
        /// dictionary entries as they were.
        /// </summary>
        public void UpdateUserConfigurationDictionary(UserConfigurationDictionary configurationDictionary)
        {
            foreach (var info in typeof(RoomCalendarConfiguration).GetProperties())
            {
                var attribute = info.GetCustomAttributes(typeof(CalendarUserConfigurationKeyAttribute), false)
                    .Cast<CalendarUserConfigurationKeyAttribute>().SingleOrDefault();
                var hasNonCalendarConfigurationKey = info.GetCustomAttributes(typeof(NonCalendarUserConfigurationKeyAttribute), false).Any();

                if (attribute == null && hasNonCalendarConfigurationKey)
                    continue;

                var key = attribute == null ? info.Name : attribute.Key;

                var configurationValue = (CalendarConfigurationValueBase)info.GetValue(this);
                configurationValue.UpdateUserConfiguration(key, configurationDictionary);
            }
        }

        /// <summary>
        /// Builds a configuration from the room's calendar folder and its user configuration.
        /// Dictionary values mark their settings specified. Settings absent from the dictionary
        /// keep their defaults and stay unspecified.
        /// </summary>
        public static RoomCalendarConfiguration Bind(ExchangeBaseService service, string smtpAddress)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            if (smtpAddress == null)
                throw new ArgumentNullException(nameof(smtpAddress));

            var calendarId = new FolderId(WellKnownFolderName.Calendar, smtpAddress);
            // Only the id, permissions and creation time are loaded, which is all the constructor
            // and the delegate scan read.
            var calendarFolder = CalendarFolderBase.Bind(service, calendarId, new PropertySet(BasePropertySet.IdOnly, FolderSchema.Permissions, ExtendedProperties.PidTagCreationTime));

            var configuration = new RoomCalendarConfiguration(smtpAddress, calendarFolder);

            // Delegates are users with the Editor permission level and a non-empty primary SMTP
            // address.
            var delegates = calendarFolder.Permissions
                .Where(x => x.PermissionLevel == FolderPermissionLevel.Editor && !String.IsNullOrEmpty(x.UserId.PrimarySmtpAddress))
                .Select(x => new EmailAddress(x.UserId.DisplayName, x.UserId.PrimarySmtpAddress))
                .ToArray();

            // With no such users, ResourceDelegates stays unspecified with its empty default.
            if (delegates.Any())
                configuration.ResourceDelegates.Value = delegates;

            var userConfiguration = BindToUserConfiguration(service, calendarId);

            if (userConfiguration != null)
            {
                // Non-string keys are ignored. Keys absent from KnownConfigurationKeyProperties
                // are logged and skipped.
                foreach (var entry in userConfiguration.Dictionary.OfType<KeyValuePair<object, object>>())
                {
                    if (entry.Key is string key)
                    {
                        if (!KnownConfigurationKeyProperties.TryGetValue(key, out var info))
                        {
                            Log.Info(UncategorizedLogEvents.Uncategorized_160, $"Encountered unknown configuration: {key}");
                            continue;
                        }

                        try
                        {
                            var configurationValue = (CalendarConfigurationValueBase)info.GetValue(configuration);
                            // Sets the wrapper's Value by reflection, which also marks it
                            // specified. A stored value whose type does not fit the property
                            // throws here. The error is logged and the setting keeps its default,
                            // so one bad entry does not stop the rest.
                            configurationValue.GetType().GetProperty("Value").SetValue(configurationValue, entry.Value);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(UncategorizedLogEvents.Uncategorized_161, $"An error occurred while populating CalendarConfiguration.{key}={entry.Value}", ex);
                        }
                    }
                }
            }

            // Resolving here lets callers use Includes and ResolvedAddresses right away. Each call
            // makes directory lookups and group expansions against the service, so Bind fails if
            // any of them throws.
            configuration.RequestInPolicy.Resolve(service);
            configuration.RequestOutOfPolicy.Resolve(service);
            configuration.BookInPolicy.Resolve(service);

            return configuration;
        }

        /// <summary>
        /// The null address and folder give an object that cannot be passed to Update. Only the
        /// nine assigned settings become specified, through the implicit conversions. All other
        /// settings stay unspecified and are ignored by the incompatibility check and by
        /// ApplySpecifiedSettingsTo.
        /// </summary>
        public static RoomCalendarConfiguration GetSupportedCalendarConfiguration()
        {
            return new RoomCalendarConfiguration(null, null)
            {
                AddNewRequestsTentatively = true,
                AutomateProcessing = CalendarProcessing.AutoAccept,
                AllowConflicts = false,
                AllowRecurringMeetings = true,
                ConflictPercentageAllowed = 0,
                MaximumConflictInstances = 0,
                ProcessExternalMeetingMessages = false,
                ScheduleOnlyDuringWorkHours = false,
                TentativePendingApproval = true
            };
        }

        /// <summary>
        /// Finds configuration settings in a room's calendar configuration that are incompatible with our configuration-management/reporting model.
        /// </summary>
        /// <returns>The names of incompatible room calendar configuration settings</returns>
        public IEnumerable<string> GetIncompatibleRoomCalendarConfigurationSettings()
        {
            return GetIncompatibleRoomCalendarConfigurationSettings(this);
        }

        /// <summary>
        /// For each setting specified in the supported reference, compares the given
        /// configuration's effective value with it and yields the property name on a mismatch. A
        /// room that stores AllowConflicts as true yields "AllowConflicts", while a room that never
        /// set it compares its default false and yields nothing. A room left on the AutoUpdate
        /// default yields "AutomateProcessing". The sequence is lazy and is reevaluated on each
        /// enumeration.
        /// </summary>
        private static IEnumerable<string> GetIncompatibleRoomCalendarConfigurationSettings(RoomCalendarConfiguration configuration)
        {
            var supportedConfiguration = GetSupportedCalendarConfiguration();

            foreach (var propertyInfo in supportedConfiguration.GetType().GetProperties())
            {
                var supportedConfigurationSetting = (CalendarConfigurationValueBase)propertyInfo.GetValue(supportedConfiguration);
                if (!supportedConfigurationSetting.IsValueSpecified)
                    continue;

                var configurationSetting = (CalendarConfigurationValueBase)propertyInfo.GetValue(configuration);

                if (!configurationSetting.Equals(supportedConfigurationSetting))
                    yield return propertyInfo.Name;
            }
        }

        /// <summary>
        /// Copies each setting specified on this instance into the target when the effective values
        /// differ. The wrapper object itself is assigned, so the target then shares it with this
        /// instance and reports it as specified.
        /// </summary>
        public void ApplySpecifiedSettingsTo(RoomCalendarConfiguration configuration)
        {
            foreach (var propertyInfo in this.GetType().GetProperties())
            {
                var propertyConfigurationSetting = (CalendarConfigurationValueBase)propertyInfo.GetValue(this);

                if (!propertyConfigurationSetting.IsValueSpecified)
                    continue;

                var configurationSetting = (CalendarConfigurationValueBase)propertyInfo.GetValue(configuration);

                if (!configurationSetting.Equals(propertyConfigurationSetting))
                    propertyInfo.SetValue(configuration, propertyConfigurationSetting);
            }
        }

        /// <summary>
        /// Loads only the id and dictionary of the "Calendar" configuration in the given folder.
        /// </summary>
        private static UserConfigurationBase BindToUserConfiguration(ExchangeBaseService service, FolderId folderId)
        {
            try
            {
                return UserConfigurationBase.Bind(service, "Calendar", folderId, UserConfigurationProperties.Id | UserConfigurationProperties.Dictionary);
            }
            catch (ServiceResponseException ex)
            {
                if (ex.ErrorCode == ServiceError.ErrorItemNotFound) // No UserConfiguration instance was found.
                {
                    return null;
                }

                throw;
            }
        }

        /// <summary>
        /// Returns true for any series of more than one occurrence with at least one conflicting
        /// occurrence. For example, 1 conflict in 10 gives true, while 0 in 10, or any count for a
        /// single occurrence, gives false.
        /// </summary>
        public bool IsRecurrenceConflictThresholdExceeded(int numberOfConflictingOccurrences, int totalNumberOfOccurrences)
        {
            // Let normal AutoAccept logic (for single instances) handle the rejection if there aren't conflicting occurrences (or there aren't any conflicts)
            if ((totalNumberOfOccurrences <= 1) || (numberOfConflictingOccurrences <= 0))
                return false;

            return true;


        }

    }
}
