namespace SyreTor.Localization.Resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ScreenTextResources_nb_NO {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ScreenTextResources_nb_NO() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("SyreTor.Localization.Resources.ScreenTextResources.nb-NO", typeof(ScreenTextResources_nb_NO).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string About {
            get {
                return ResourceManager.GetString("About", resourceCulture);
            }
        }
        
        public static string AllDay {
            get {
                return ResourceManager.GetString("AllDay", resourceCulture);
            }
        }
        
        public static string AnErrorHasOccurred {
            get {
                return ResourceManager.GetString("AnErrorHasOccurred", resourceCulture);
            }
        }
        
        public static string Apr {
            get {
                return ResourceManager.GetString("Apr", resourceCulture);
            }
        }
        
        public static string April {
            get {
                return ResourceManager.GetString("April", resourceCulture);
            }
        }
        
        public static string Attributes {
            get {
                return ResourceManager.GetString("Attributes", resourceCulture);
            }
        }
        
        public static string Aug {
            get {
                return ResourceManager.GetString("Aug", resourceCulture);
            }
        }
        
        public static string August {
            get {
                return ResourceManager.GetString("August", resourceCulture);
            }
        }
        
        public static string Availability {
            get {
                return ResourceManager.GetString("Availability", resourceCulture);
            }
        }
        
        public static string Available {
            get {
                return ResourceManager.GetString("Available", resourceCulture);
            }
        }
        
        public static string AvailableForTheRestOfTheDay {
            get {
                return ResourceManager.GetString("AvailableForTheRestOfTheDay", resourceCulture);
            }
        }
        
        public static string AvailableFrom {
            get {
                return ResourceManager.GetString("AvailableFrom", resourceCulture);
            }
        }
        
        public static string AvailableNext {
            get {
                return ResourceManager.GetString("AvailableNext", resourceCulture);
            }
        }
        
        public static string AvailableNextWithTime {
            get {
                return ResourceManager.GetString("AvailableNextWithTime", resourceCulture);
            }
        }
        
        public static string Back {
            get {
                return ResourceManager.GetString("Back", resourceCulture);
            }
        }
        
        public static string BookingInteractivityNotEnabled {
            get {
                return ResourceManager.GetString("BookingInteractivityNotEnabled", resourceCulture);
            }
        }
        
        public static string BookNow {
            get {
                return ResourceManager.GetString("BookNow", resourceCulture);
            }
        }
        
        public static string Busy {
            get {
                return ResourceManager.GetString("Busy", resourceCulture);
            }
        }
        
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        public static string CannotBookRoom {
            get {
                return ResourceManager.GetString("CannotBookRoom", resourceCulture);
            }
        }
        
        public static string CannotRescheduleRoom {
            get {
                return ResourceManager.GetString("CannotRescheduleRoom", resourceCulture);
            }
        }
        
        public static string Capacity {
            get {
                return ResourceManager.GetString("Capacity", resourceCulture);
            }
        }
        
        public static string ClosedForTheRestOfTheDay {
            get {
                return ResourceManager.GetString("ClosedForTheRestOfTheDay", resourceCulture);
            }
        }
        
        public static string ClosedUntil {
            get {
                return ResourceManager.GetString("ClosedUntil", resourceCulture);
            }
        }
        
        public static string ConfirmInteractivityNotEnabled {
            get {
                return ResourceManager.GetString("ConfirmInteractivityNotEnabled", resourceCulture);
            }
        }
        
        public static string Contact {
            get {
                return ResourceManager.GetString("Contact", resourceCulture);
            }
        }
        
        public static string Current {
            get {
                return ResourceManager.GetString("Current", resourceCulture);
            }
        }
        
        public static string CurrentMeeting {
            get {
                return ResourceManager.GetString("CurrentMeeting", resourceCulture);
            }
        }
        
        public static string Dec {
            get {
                return ResourceManager.GetString("Dec", resourceCulture);
            }
        }
        
        public static string December {
            get {
                return ResourceManager.GetString("December", resourceCulture);
            }
        }
        
        public static string Description {
            get {
                return ResourceManager.GetString("Description", resourceCulture);
            }
        }
        
        public static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        public static string Email {
            get {
                return ResourceManager.GetString("Email", resourceCulture);
            }
        }
        
        public static string EndMeeting {
            get {
                return ResourceManager.GetString("EndMeeting", resourceCulture);
            }
        }
        
        public static string EndsIn {
            get {
                return ResourceManager.GetString("EndsIn", resourceCulture);
            }
        }
        
        public static string EndsInWithTime {
            get {
                return ResourceManager.GetString("EndsInWithTime", resourceCulture);
            }
        }
        
        public static string ErrorOccurredTryingToResolve {
            get {
                return ResourceManager.GetString("ErrorOccurredTryingToResolve", resourceCulture);
            }
        }
        
        public static string ErrorReporting {
            get {
                return ResourceManager.GetString("ErrorReporting", resourceCulture);
            }
        }
        
        public static string ErrorReportIssueSolved {
            get {
                return ResourceManager.GetString("ErrorReportIssueSolved", resourceCulture);
            }
        }
        
        public static string ErrorReportIssueSolvedHeader {
            get {
                return ResourceManager.GetString("ErrorReportIssueSolvedHeader", resourceCulture);
            }
        }
        
        public static string ErrorReportSentHeader {
            get {
                return ResourceManager.GetString("ErrorReportSentHeader", resourceCulture);
            }
        }
        
        public static string ExtendMeeting {
            get {
                return ResourceManager.GetString("ExtendMeeting", resourceCulture);
            }
        }
        
        public static string Feb {
            get {
                return ResourceManager.GetString("Feb", resourceCulture);
            }
        }
        
        public static string February {
            get {
                return ResourceManager.GetString("February", resourceCulture);
            }
        }
        
        public static string FollowUpTime {
            get {
                return ResourceManager.GetString("FollowUpTime", resourceCulture);
            }
        }
        
        public static string Free {
            get {
                return ResourceManager.GetString("Free", resourceCulture);
            }
        }
        
        public static string Fri {
            get {
                return ResourceManager.GetString("Fri", resourceCulture);
            }
        }
        
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        public static string HoursAndMinuteLeftFormat {
            get {
                return ResourceManager.GetString("HoursAndMinuteLeftFormat", resourceCulture);
            }
        }
        
        public static string HourShort {
            get {
                return ResourceManager.GetString("HourShort", resourceCulture);
            }
        }
        
        public static string HoursLeftFormat {
            get {
                return ResourceManager.GetString("HoursLeftFormat", resourceCulture);
            }
        }
        
        public static string InteractivityNotEnabled {
            get {
                return ResourceManager.GetString("InteractivityNotEnabled", resourceCulture);
            }
        }
        
        public static string Jan {
            get {
                return ResourceManager.GetString("Jan", resourceCulture);
            }
        }
        
        public static string January {
            get {
                return ResourceManager.GetString("January", resourceCulture);
            }
        }
        
        public static string Jul {
            get {
                return ResourceManager.GetString("Jul", resourceCulture);
            }
        }
        
        public static string July {
            get {
                return ResourceManager.GetString("July", resourceCulture);
            }
        }
        
        public static string Jun {
            get {
                return ResourceManager.GetString("Jun", resourceCulture);
            }
        }
        
        public static string June {
            get {
                return ResourceManager.GetString("June", resourceCulture);
            }
        }
        
        public static string LicensedTo {
            get {
                return ResourceManager.GetString("LicensedTo", resourceCulture);
            }
        }
        
        public static string Mar {
            get {
                return ResourceManager.GetString("Mar", resourceCulture);
            }
        }
        
        public static string March {
            get {
                return ResourceManager.GetString("March", resourceCulture);
            }
        }
        
        public static string May {
            get {
                return ResourceManager.GetString("May", resourceCulture);
            }
        }
        
        public static string MayFull {
            get {
                return ResourceManager.GetString("MayFull", resourceCulture);
            }
        }
        
        public static string MeetingBy {
            get {
                return ResourceManager.GetString("MeetingBy", resourceCulture);
            }
        }
        
        public static string MeetingConfirmed {
            get {
                return ResourceManager.GetString("MeetingConfirmed", resourceCulture);
            }
        }
        
        public static string MeetingInformation {
            get {
                return ResourceManager.GetString("MeetingInformation", resourceCulture);
            }
        }
        
        public static string MeetingsToday {
            get {
                return ResourceManager.GetString("MeetingsToday", resourceCulture);
            }
        }
        
        public static string MeetingType {
            get {
                return ResourceManager.GetString("MeetingType", resourceCulture);
            }
        }
        
        public static string MinutesLeft {
            get {
                return ResourceManager.GetString("MinutesLeft", resourceCulture);
            }
        }
        
        public static string MinutesLeftFormat {
            get {
                return ResourceManager.GetString("MinutesLeftFormat", resourceCulture);
            }
        }
        
        public static string MinutesShort {
            get {
                return ResourceManager.GetString("MinutesShort", resourceCulture);
            }
        }
        
        public static string MinutesToStart {
            get {
                return ResourceManager.GetString("MinutesToStart", resourceCulture);
            }
        }
        
        public static string MobilePhone {
            get {
                return ResourceManager.GetString("MobilePhone", resourceCulture);
            }
        }
        
        public static string Mon {
            get {
                return ResourceManager.GetString("Mon", resourceCulture);
            }
        }
        
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        public static string Next {
            get {
                return ResourceManager.GetString("Next", resourceCulture);
            }
        }
        
        public static string NextMeeting {
            get {
                return ResourceManager.GetString("NextMeeting", resourceCulture);
            }
        }
        
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        public static string NoDetails {
            get {
                return ResourceManager.GetString("NoDetails", resourceCulture);
            }
        }
        
        public static string NoUpcomingMeetings {
            get {
                return ResourceManager.GetString("NoUpcomingMeetings", resourceCulture);
            }
        }
        
        public static string Nov {
            get {
                return ResourceManager.GetString("Nov", resourceCulture);
            }
        }
        
        public static string November {
            get {
                return ResourceManager.GetString("November", resourceCulture);
            }
        }
        
        public static string OccupiedFrom {
            get {
                return ResourceManager.GetString("OccupiedFrom", resourceCulture);
            }
        }
        
        public static string Oct {
            get {
                return ResourceManager.GetString("Oct", resourceCulture);
            }
        }
        
        public static string October {
            get {
                return ResourceManager.GetString("October", resourceCulture);
            }
        }
        
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }
        
        public static string Organizer {
            get {
                return ResourceManager.GetString("Organizer", resourceCulture);
            }
        }
        
        public static string Owner {
            get {
                return ResourceManager.GetString("Owner", resourceCulture);
            }
        }
        
        public static string Participants {
            get {
                return ResourceManager.GetString("Participants", resourceCulture);
            }
        }
        
        public static string Period {
            get {
                return ResourceManager.GetString("Period", resourceCulture);
            }
        }
        
        public static string Phone {
            get {
                return ResourceManager.GetString("Phone", resourceCulture);
            }
        }
        
        public static string PleaseDescribeTheErrorHere {
            get {
                return ResourceManager.GetString("PleaseDescribeTheErrorHere", resourceCulture);
            }
        }
        
        public static string PleaseEnterPinCode {
            get {
                return ResourceManager.GetString("PleaseEnterPinCode", resourceCulture);
            }
        }
        
        public static string PleaseWaitAMoment {
            get {
                return ResourceManager.GetString("PleaseWaitAMoment", resourceCulture);
            }
        }
        
        public static string PoweredBy {
            get {
                return ResourceManager.GetString("PoweredBy", resourceCulture);
            }
        }

        public static string PreparationTime {
            get {
                return ResourceManager.GetString("PreparationTime", resourceCulture);
            }
        }

        public static string PrivateMeeting {
            get {
                return ResourceManager.GetString("PrivateMeeting", resourceCulture);
            }
        }
        
        public static string Reported {
            get {
                return ResourceManager.GetString("Reported", resourceCulture);
            }
        }
        
        public static string RescheduleInteractivityNotEnabled {
            get {
                return ResourceManager.GetString("RescheduleInteractivityNotEnabled", resourceCulture);
            }
        }

        public static string RoomDescription {
            get {
                return ResourceManager.GetString("RoomDescription", resourceCulture);
            }
        }
        
        public static string Sat {
            get {
                return ResourceManager.GetString("Sat", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string ScreenBookNow {
            get {
                return ResourceManager.GetString("ScreenBookNow", resourceCulture);
            }
        }
        
        public static string ScreenChooseEndTimeHeader {
            get {
                return ResourceManager.GetString("ScreenChooseEndTimeHeader", resourceCulture);
            }
        }
        
        public static string ScreenConfirm {
            get {
                return ResourceManager.GetString("ScreenConfirm", resourceCulture);
            }
        }
        
        public static string ScreenConfirmEndMeeting {
            get {
                return ResourceManager.GetString("ScreenConfirmEndMeeting", resourceCulture);
            }
        }
        
        public static string ScreenConfirmHeader {
            get {
                return ResourceManager.GetString("ScreenConfirmHeader", resourceCulture);
            }
        }
        
        public static string ScreenEndNow {
            get {
                return ResourceManager.GetString("ScreenEndNow", resourceCulture);
            }
        }
        
        public static string ScreenMessageHeader {
            get {
                return ResourceManager.GetString("ScreenMessageHeader", resourceCulture);
            }
        }
        
        public static string ScreenReschedule {
            get {
                return ResourceManager.GetString("ScreenReschedule", resourceCulture);
            }
        }
        
        public static string ScreenRescheduleHeader {
            get {
                return ResourceManager.GetString("ScreenRescheduleHeader", resourceCulture);
            }
        }
        
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }
        
        public static string Sep {
            get {
                return ResourceManager.GetString("Sep", resourceCulture);
            }
        }
        
        public static string September {
            get {
                return ResourceManager.GetString("September", resourceCulture);
            }
        }
        
        public static string ServiceAccountNotAuthorizedForFeature {
            get {
                return ResourceManager.GetString("ServiceAccountNotAuthorizedForFeature", resourceCulture);
            }
        }
        
        public static string ServiceOfRoom {
            get {
                return ResourceManager.GetString("ServiceOfRoom", resourceCulture);
            }
        }
        
        public static string SpontaneousMeeting {
            get {
                return ResourceManager.GetString("SpontaneousMeeting", resourceCulture);
            }
        }
        
        public static string Standard {
            get {
                return ResourceManager.GetString("Standard", resourceCulture);
            }
        }
        
        public static string StartsIn {
            get {
                return ResourceManager.GetString("StartsIn", resourceCulture);
            }
        }
        
        public static string Submit {
            get {
                return ResourceManager.GetString("Submit", resourceCulture);
            }
        }
        
        public static string Sun {
            get {
                return ResourceManager.GetString("Sun", resourceCulture);
            }
        }
        
        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string TableSetups {
            get {
                return ResourceManager.GetString("TableSetups", resourceCulture);
            }
        }
        
        public static string TechnicalDetails {
            get {
                return ResourceManager.GetString("TechnicalDetails", resourceCulture);
            }
        }
        
        public static string Thu {
            get {
                return ResourceManager.GetString("Thu", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string Time {
            get {
                return ResourceManager.GetString("Time", resourceCulture);
            }
        }
        
        public static string To {
            get {
                return ResourceManager.GetString("To", resourceCulture);
            }
        }
        
        public static string Tue {
            get {
                return ResourceManager.GetString("Tue", resourceCulture);
            }
        }
        
        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string Unavailable {
            get {
                return ResourceManager.GetString("Unavailable", resourceCulture);
            }
        }
        
        public static string Wed {
            get {
                return ResourceManager.GetString("Wed", resourceCulture);
            }
        }
        
        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
        
        public static string WeekSchema {
            get {
                return ResourceManager.GetString("WeekSchema", resourceCulture);
            }
        }
        
        public static string WrongPinCode {
            get {
                return ResourceManager.GetString("WrongPinCode", resourceCulture);
            }
        }
        
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
