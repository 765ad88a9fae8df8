/*
 * Lists license warnings and errors and ties each value except None to a localized message key
 * through LocalizedMessageAttribute. GetLocalizedMessage finds that attribute by reflection and
 * passes the caller's arguments, as strings, to the key's Localize call.
 */
using System;
using System.Linq;
using System.Reflection;
using SyreTor.Localization;


namespace SyreTor.Services
{
    public enum LicenseMessageType
    {
        /// <summary>
        /// None carries no attribute, so asking for its localized message throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        None = 0,
        /// <summary>
        /// Near-limit and limit-reached values come in pairs for each item kind, in that order.
        /// </summary>
        [LocalizedMessage(Messages.License_Messages_Room_Capacity_Near_Limit)]
        RoomNearLimitWarning = 1,
        [LocalizedMessage(Messages.License_Messages_Room_Capacity_Limit_Reached)]
        RoomLimitReached = 2,
        [LocalizedMessage(Messages.License_Messages_Catering_Capacity_Near_Limit)]
        CateringNearLimitWarning = 3,
        [LocalizedMessage(Messages.License_Messages_Catering_Capacity_Limit_Reached)]
        CateringLimitReached = 4,
        [LocalizedMessage(Messages.License_Messages_Equipment_Capacity_Near_Limit)]
        EquipmentNearLimitWarning = 5,
        [LocalizedMessage(Messages.License_Messages_Equipment_Capacity_Limit_Reached)]
        EquipmentLimitReached = 6,
        [LocalizedMessage(Messages.License_Messages_Resource_Capacity_Near_Limit)]
        TotalResourceNearLimitWarning = 7,
        [LocalizedMessage(Messages.License_Messages_Resource_Capacity_Limit_Reached)]
        TotalResourceLimitReached = 8,
        [LocalizedMessage(Messages.License_Messages_Active_User_Capacity_Near_Limit)]
        ActiveUsersNearLimitWarning = 9,
        [LocalizedMessage(Messages.License_Messages_Active_User_Capacity_Limit_Reached)]
        ActiveUsersLimitReached = 10,
        [LocalizedMessage(Messages.License_Messages_Near_Expiration)]
        LicenseNearExpirationWarning = 11,
        /// <summary>
        /// LicenseResultBase treats Expired, Invalid and NotFound as stop messages and
        /// ServerInvalid as its own category.
        /// </summary>
        [LocalizedMessage(Messages.License_Messages_Expired)]
        LicenseExpired = 12,
        [LocalizedMessage(Messages.License_Messages_Invalid)]
        LicenseInvalid = 13,
        [LocalizedMessage(Messages.License_Messages_Not_Found)]
        LicenseNotFound = 14,
        [LocalizedMessage(Messages.License_Messages_Needs_Server)]
        ServerInvalid = 15
    }

    public static class LicenseMessageTypeExtentions
    {
        public static string GetLocalizedMessage(this LicenseMessageType messageType,
            params object[] args)
        {
            // Each argument goes through Convert.ToString, so a null becomes an empty string and
            // numbers follow the current culture. Near-limit callers pass the remaining count and
            // limit-reached callers pass the total.
            return messageType.GetLocalizationEnum().Localize(args.Select(a => Convert.ToString(a)).ToArray());
        }

        private static Messages GetLocalizationEnum(this LicenseMessageType messageType)
        {
            // The enum field is found by its name. An undefined numeric value has no such member,
            // so indexing the empty result throws before the null check, and a value carrying two
            // attributes makes SingleOrDefault throw.
            var result = (LocalizedMessageAttribute)typeof(LicenseMessageType)
                .GetMember(messageType.ToString())[0]
                .GetCustomAttributes(typeof(LocalizedMessageAttribute), false)
                .SingleOrDefault();
            if (result == null) throw new ArgumentOutOfRangeException("messageType");
            return result.Message;
        }
    }
}
