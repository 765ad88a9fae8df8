/*
 * Collects the messages produced by a license check, together with the license's customer name,
 * expiry and validity read when it is created. Each added message is also classified into stop,
 * critical or server-invalid flags, and the Has properties read those flags instead of scanning
 * the list.
 */
using System;
using System.Collections.Generic;


namespace SyreTor.Services
{
    public class LicenseResultBase
    {
        /// <summary>
        /// Only SetMessageStatus sets these flags and nothing resets them; ClearMessages empties
        /// the list but leaves the flags set.
        /// </summary>
        private bool _hasStopMessages = false;
        private bool _hasCriticalMessages = false;
        private bool _hasServerInvalidMessages = false;

        /// <summary>
        /// These values are read from the license once, here, and later changes to the license are
        /// not reflected.
        /// </summary>
        public LicenseResultBase(ApplicationLicenseBase license)
        {
            LicenseMessages = new List<LicenseMessage>();
            CustomerName = license.CustomerName;
            Expiration = license.Expiration;
            LicenseInvalid = !license.IsValid;
            LicenseExpired = license.IsExpired;
        }

        public List<LicenseMessage> LicenseMessages { get; private set; }
        public string CustomerName { get; private set; }
        public DateTime Expiration { get; private set; }
        public bool LicenseExpired { get; private set; }
        public bool LicenseInvalid { get; private set; }

        public bool HasMessages
        {
            get { return LicenseMessages.Count > 0; }
        }
        /// <summary>
        /// This is true only when there is at least one message and no message has set a flag.
        /// Near-limit warnings, near-expiration and limit-reached for rooms, catering, equipment
        /// and total resources count as warnings.
        /// </summary>
        public bool HasOnlyWarningMessages
        {
            get { return LicenseMessages.Count > 0 && !_hasStopMessages && !_hasCriticalMessages && !_hasServerInvalidMessages; }
        }
        public bool HasStopMessages
        {
            get { return _hasStopMessages; }
        }
        public bool HasCriticalMessages
        {
            get { return _hasCriticalMessages; }
        }
        public bool HasServerInvalidMessages
        {
            get { return _hasServerInvalidMessages; }
        }
        /// <summary>
        /// Critical messages, such as the active-user limit, do not make this true.
        /// </summary>
        public bool HasInvalidMessages
        {
            get { return _hasStopMessages || _hasServerInvalidMessages; }
        }

        /// <summary>
        /// Uses the type's localized text with no format arguments, so None throws here.
        /// </summary>
        public void AddMessage(LicenseMessageType type)
        {
            AddMessage(type, type.GetLocalizedMessage());
        }

        public void AddMessage(LicenseMessageType type, string message)
        {
            LicenseMessages.Add(new LicenseMessage(type, message));
            SetMessageStatus(type);
        }
        
        public void ClearMessages()
        {
            LicenseMessages.Clear();
        }

        /// <summary>
        /// Types not listed, including every near-limit warning and most limit-reached ones, leave
        /// all flags unchanged.
        /// </summary>
        private void SetMessageStatus(LicenseMessageType type)
        {
            switch (type)
            {
                case LicenseMessageType.ActiveUsersLimitReached:
                    _hasCriticalMessages = true;
                    break;
                case LicenseMessageType.LicenseExpired:
                    _hasStopMessages = true;
                    break;
                case LicenseMessageType.LicenseInvalid:
                    _hasStopMessages = true;
                    break;
                case LicenseMessageType.LicenseNotFound:
                    _hasStopMessages = true;
                    break;
                case LicenseMessageType.ServerInvalid:
                    _hasServerInvalidMessages = true;
                    break;
            }
        }
    }
}
