/*
 * Enumerates splash screens in pairs, each name followed by its Title twin; values are implicit,
 * so member order sets them.
 */
namespace SyreTor.Localization;

public enum SplashScreens
{
    MyCalendarView,
    MyCalendarViewTitle,
    NewMobileSupport,
    NewMobileSupportTitle,
    ReschedulingInOneFlow,
    ReschedulingInOneFlowTitle,
    RoomCancellation,
    RoomCancellationTitle,
    ScheduledReporting,
    ScheduledReportingTitle,
    SchedulingAssistant,
    SchedulingAssistantTitle,
    VisitorBoardingCard,
    VisitorBoardingCardTitle,
    /// <summary>
    /// Placed last, outside the alphabetical run above.
    /// </summary>
    NewAdminUi,
    NewAdminUiTitle
}
