/*
 * Outcome of looking up one appointment in an owner's mailbox, created only through the static
 * factories because every constructor is private. A result counts as succeeded when it holds a
 * descriptor, failed when it holds an Error, and not found when it holds neither; a failed result
 * may still keep the appointment that was bound before the failure. Result rethrows the stored
 * error rather than returning null, so callers check Succeeded or HasError first.
 */
namespace CalteRo
{
    using System;

    using ExchangeWebServicesAbstractions;

    using Microsoft.Exchange.WebServices.Data;

    using QuabeLio.Descriptors;

    public class AppointmentResolutionResult
    {
        private readonly AppointmentBase _appointment;
        private readonly AppointmentDescriptor _result;

        public string AppointmentOwnerEmailAddress { get; private set; }

        public bool Succeeded => _result != null;

        public bool HasError => Error != null;

        public AppointmentBase Appointment => _appointment;

        /// <summary>
        /// Gives the descriptor on success, throws the stored exception on failure, and returns
        /// null only for a not-found result.
        /// </summary>
        public AppointmentDescriptor Result
        {
            get
            {
                if (_result != null) { return _result; }
                if (Error != null) { throw Error; }
                return null;
            }
        }

        public Exception Error { get; private set; }

        /// <summary>
        /// True when there is neither descriptor nor error, and also when the error is a
        /// ServiceResponseException with ErrorItemNotFound; any other error counts as a failure,
        /// not as missing.
        /// </summary>
        public bool NotFound
        {
            get
            {
                if (_result != null) return false;
                if (!HasError) return true;

                var serviceResponseException = Error as ServiceResponseException;
                return serviceResponseException != null && serviceResponseException.ErrorCode == ServiceError.ErrorItemNotFound;
            }
        }

        AppointmentResolutionResult(string ownerEmailAddress)
        {
            AppointmentOwnerEmailAddress = ownerEmailAddress;
        }

        /// <summary>
        /// Constructors chain so each level sets one more field; Error is assigned separately by
        /// the failure factories through an object initializer.
        /// </summary>
        AppointmentResolutionResult(string ownerEmailAddress, AppointmentBase appointment)
            : this(ownerEmailAddress)
        {
            _appointment = appointment;
        }

        AppointmentResolutionResult(string ownerEmailAddress, AppointmentBase appointment, AppointmentDescriptor result)
            : this(ownerEmailAddress, appointment)
        {
            _result = result;
        }

        /// <summary>
        /// All three arguments are required, so a succeeded result always has an owner, an
        /// appointment and a descriptor.
        /// </summary>
        public static AppointmentResolutionResult CreateSucceededResult(string ownerEmailAddress, AppointmentBase appointment, AppointmentDescriptor result)
        {
            if (ownerEmailAddress == null) { throw new ArgumentNullException(nameof(ownerEmailAddress)); }
            if (appointment == null) { throw new ArgumentNullException(nameof(appointment)); }
            if (result == null) { throw new ArgumentNullException(nameof(result)); }
            return new AppointmentResolutionResult(ownerEmailAddress, appointment, result);
        }

        public static AppointmentResolutionResult CreateFailedResult(string ownerEmailAddress, Exception error)
        {
            if (ownerEmailAddress == null) { throw new ArgumentNullException(nameof(ownerEmailAddress)); }
            if (error == null) { throw new ArgumentNullException(nameof(error)); }
            return new AppointmentResolutionResult(ownerEmailAddress) { Error = error };
        }

        public static AppointmentResolutionResult CreateFailedResult(string ownerEmailAddress, AppointmentBase appointment, Exception error)
        {
            if (ownerEmailAddress == null) { throw new ArgumentNullException(nameof(ownerEmailAddress)); }
            if (appointment == null) { throw new ArgumentNullException(nameof(appointment)); }
            if (error == null) { throw new ArgumentNullException(nameof(error)); }
            return new AppointmentResolutionResult(ownerEmailAddress, appointment) { Error = error };
        }

        /// <summary>
        /// Unlike the other factories, this one does not check the owner address, so a null address
        /// is stored as given.
        /// </summary>
        public static AppointmentResolutionResult CreateNotFoundResult(string ownerEmailAddress)
        {
            return new AppointmentResolutionResult(ownerEmailAddress);
        }
    }
}
