/*
 * Meeting states as bit-like values: Meeting is 1, Received adds 2 and Canceled adds 4, so 1|2|4
 * gives 7.
 */
namespace ExchangeWebServicesAbstractions
{
    public enum MeetingStatus
    {
        NonMeeting = 0,
        Meeting = 1,
        MeetingReceived = 3,
        MeetingCanceled = 5,
        MeetingReceivedAndCanceled = 7
    }
}
