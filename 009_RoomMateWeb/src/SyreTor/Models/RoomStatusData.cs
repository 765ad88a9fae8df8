/*
 * Per-room status entries with a current-status block. CurrentStatus works out how far through a
 * busy period the room is, as a whole percentage.
 */
using System;

namespace SyreTor.Models
{
    public class RoomStatus
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Owner { get; set; }

        public CurrentStatus Status { get; set; }
        public string MeetingTitle { get; set; }

        public int Capacity { get; set; }

        //
        // Summary:
        //     A description of the room.
        public string Description { get; set; }

        //
        // Summary:
        //     File name of the room image
        public string ImagePath { get; set; }
    }
    public class CurrentStatus
    {
        /// <summary>
        /// RemainingProcent stays 0 for a free room. For a busy room it is computed once at
        /// construction, so it does not advance afterwards.
        /// </summary>
        public CurrentStatus(bool free, int hoursLeft, int minutesLeft, string period, DateTimeRangeWithZone periodRange)
        {
            Free = free;
            HoursLeft = hoursLeft;
            MinutesLeft = minutesLeft;
            Period = period;
            RemainingProcent = 0;
            if (!free)
            {
                RemainingProcent = GetRemaining(periodRange);
            }
        }

        private int GetRemaining(DateTimeRangeWithZone periodRange)
        {
            if (periodRange == null)
                return 0;

            // Only while UTC now lies inside the period, otherwise 0. Elapsed minutes are
            // truncated: 45.9 minutes into a period with a Duration of 90 gives 45 / 90, which is
            // 50.
            if (periodRange.Includes(DateTime.UtcNow))
            {
                var allTime = periodRange.Duration;
                int passedTime = (int)DateTime.UtcNow.Subtract(periodRange.StartUtc).TotalMinutes;
                return (int)(passedTime / (double)allTime * 100);
            }
            return 0;
        }

        public bool Free { get; set; }

        public int HoursLeft { get; set; }

        public int MinutesLeft { get; set; }

        public string Period { get; set; }

        public int RemainingProcent { get; set; }
    }
}
