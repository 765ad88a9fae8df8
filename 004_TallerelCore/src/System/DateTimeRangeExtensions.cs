namespace System
{
    public static class DateTimeRangeExtensions
    {
        /// <summary>
        /// The part that two ranges share, or <c>null</c> where they do not overlap.
        /// </summary>
        public static DateTimeRange IntersectRange(this DateTimeRange range, DateTimeRange other)
        {
            if (range == null) throw new ArgumentNullException(nameof(range));
            if (other == null) throw new ArgumentNullException(nameof(other));

            // Overlaps already rejects empty and merely touching ranges, so a returned range
            // always has a positive length.
            if (!range.Overlaps(other))
            {
                return null;
            }

            var start = range.Start > other.Start ? range.Start : other.Start;
            var end = range.End < other.End ? range.End : other.End;
            return new DateTimeRange(start, end);
        }
    }
}
