namespace SyreTor.Localization.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class DialogResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal DialogResources() {
        }
        
        /// <summary>
        ///  Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyreTor.Localization.Resources.DialogResources", typeof(DialogResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Overrides the current thread's CurrentUICulture property for all
        ///  resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string AddUsersWithDomain {
            get {
                return ResourceManager.GetString("AddUsersWithDomain", resourceCulture);
            }
        }
        
        public static string AreYouSure {
            get {
                return ResourceManager.GetString("AreYouSure", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToActivateResource {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToActivateResource", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToAddUsersWithDomain {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToAddUsersWithDomain", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeactivateResource {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeactivateResource", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDelete {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDelete", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteAllBookingsInThisMeeting {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteAllBookingsInThisMeeting", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteAllRoomBookingsInThisMeeting {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteAllRoomBookingsInThisMeeting", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteDeliveryRoom {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteDeliveryRoom", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteRoomBooking {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteRoomBooking", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteScheduledReport {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteScheduledReport", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteSeries {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteSeries", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToDeleteUsedImage {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToDeleteUsedImage", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToEndBookingsNow {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToEndBookingsNow", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToEndMeetingNow {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToEndMeetingNow", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToLockAllBookingsInThisMeeting {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToLockAllBookingsInThisMeeting", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToLockAllBookingsOnThisPage {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToLockAllBookingsOnThisPage", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToLogout {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToLogout", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToRemoveUsersWithDomain {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToRemoveUsersWithDomain", resourceCulture);
            }
        }
        
        public static string AreYouSureYouWantToResetAttendees {
            get {
                return ResourceManager.GetString("AreYouSureYouWantToResetAttendees", resourceCulture);
            }
        }
        
        public static string AskCompleteAllListedBookings {
            get {
                return ResourceManager.GetString("AskCompleteAllListedBookings", resourceCulture);
            }
        }
        
        public static string CouldNotDeleteAllBooking {
            get {
                return ResourceManager.GetString("CouldNotDeleteAllBooking", resourceCulture);
            }
        }
        
        public static string DeleteVisitorLocation {
            get {
                return ResourceManager.GetString("DeleteVisitorLocation", resourceCulture);
            }
        }
        
        public static string DiscardUnsavedChanges {
            get {
                return ResourceManager.GetString("DiscardUnsavedChanges", resourceCulture);
            }
        }
        
        public static string DoYouWantToOrder {
            get {
                return ResourceManager.GetString("DoYouWantToOrder", resourceCulture);
            }
        }
        
        public static string DoYouWantToReplaceFile {
            get {
                return ResourceManager.GetString("DoYouWantToReplaceFile", resourceCulture);
            }
        }
        
        public static string DoYouWantToUpdateFutureBookingsWithNote {
            get {
                return ResourceManager.GetString("DoYouWantToUpdateFutureBookingsWithNote", resourceCulture);
            }
        }
        
        public static string InvalidInput {
            get {
                return ResourceManager.GetString("InvalidInput", resourceCulture);
            }
        }
        
        public static string NewPasswordCreated {
            get {
                return ResourceManager.GetString("NewPasswordCreated", resourceCulture);
            }
        }
        
        public static string OverwriteExistingImage {
            get {
                return ResourceManager.GetString("OverwriteExistingImage", resourceCulture);
            }
        }
        
        public static string PleaseChooseADay {
            get {
                return ResourceManager.GetString("PleaseChooseADay", resourceCulture);
            }
        }
        
        public static string PleaseChooseAnEndTimeThatIsLaterThanStartTime {
            get {
                return ResourceManager.GetString("PleaseChooseAnEndTimeThatIsLaterThanStartTime", resourceCulture);
            }
        }
        
        public static string PleaseChooseDeliveryPlaceAndOrder {
            get {
                return ResourceManager.GetString("PleaseChooseDeliveryPlaceAndOrder", resourceCulture);
            }
        }
        
        public static string ReimportExchangeRoomBookings {
            get {
                return ResourceManager.GetString("ReimportExchangeRoomBookings", resourceCulture);
            }
        }
        
        public static string RemoveUsersWithDomain {
            get {
                return ResourceManager.GetString("RemoveUsersWithDomain", resourceCulture);
            }
        }
        
        public static string ReservationTimeToLong {
            get {
                return ResourceManager.GetString("ReservationTimeToLong", resourceCulture);
            }
        }
        
        public static string Title_ForgotPassword {
            get {
                return ResourceManager.GetString("Title_ForgotPassword", resourceCulture);
            }
        }
        
        public static string Title_Login {
            get {
                return ResourceManager.GetString("Title_Login", resourceCulture);
            }
        }
        
        public static string Title_NewUser {
            get {
                return ResourceManager.GetString("Title_NewUser", resourceCulture);
            }
        }
        
        public static string UnexpectedAjaxError {
            get {
                return ResourceManager.GetString("UnexpectedAjaxError", resourceCulture);
            }
        }
        
        public static string UnexpectedMeetingError {
            get {
                return ResourceManager.GetString("UnexpectedMeetingError", resourceCulture);
            }
        }
        
        public static string UploadFailed {
            get {
                return ResourceManager.GetString("UploadFailed", resourceCulture);
            }
        }
        
        public static string YouAreNotLoggedIn {
            get {
                return ResourceManager.GetString("YouAreNotLoggedIn", resourceCulture);
            }
        }
        
        public static string YouHaveChangedResourceWithoutBooking {
            get {
                return ResourceManager.GetString("YouHaveChangedResourceWithoutBooking", resourceCulture);
            }
        }
        
        public static string YouHaveChoosenSomeResources {
            get {
                return ResourceManager.GetString("YouHaveChoosenSomeResources", resourceCulture);
            }
        }
        
        public static string YouHaveEnteredAmountWithoutBooking {
            get {
                return ResourceManager.GetString("YouHaveEnteredAmountWithoutBooking", resourceCulture);
            }
        }
        
        public static string YouHaveRemovedResourceWithoutBooking {
            get {
                return ResourceManager.GetString("YouHaveRemovedResourceWithoutBooking", resourceCulture);
            }
        }
        
        public static string YouHaveSelectedResourceWithoutBooking {
            get {
                return ResourceManager.GetString("YouHaveSelectedResourceWithoutBooking", resourceCulture);
            }
        }
        
        public static string YouHaveUnsavedData {
            get {
                return ResourceManager.GetString("YouHaveUnsavedData", resourceCulture);
            }
        }
    }
}
