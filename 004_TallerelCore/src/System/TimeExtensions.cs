namespace System
{
    public static class TimeExtensions
    {
        /// <summary>
        /// A time of day written as the number hhmm (e.g. 830 for 08:30, 2359 for 23:59), as Tallerel settings store it.
        /// </summary>
        public static TimeSpan ParseTallerelTime(this int hhmm)
        {
            var hours = hhmm / 100;
            var minutes = hhmm % 100;
            // 2400 is accepted and gives a full day (24:00). Values such as 1260 and 2401 throw.
            if (hhmm < 0 || hours > 24 || minutes > 59 || (hours == 24 && minutes > 0))
            {
                throw new ArgumentOutOfRangeException(nameof(hhmm), hhmm, "Expected a time of day written as hhmm.");
            }

            return new TimeSpan(hours, minutes, 0);
        }
    }
}
