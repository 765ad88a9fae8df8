/*
 * Value identifying a calendar item by a UID string and, for a single occurrence, by its original
 * start time. Two values are equal only when the Id is non-empty, both Ids match, and both start
 * times are either absent or equal, so a null or empty Id never equals anything, not even an
 * identical value.
 */
namespace CalteRo
{
    using System;

    [Serializable]
    public struct CleanGlobalObjectId : IEquatable<CleanGlobalObjectId>
    {
        public string Id;

        public DateTime? OriginalOccurrenceStartTime;

        public CleanGlobalObjectId(string objectId)
        {
            this.Id = objectId;
            this.OriginalOccurrenceStartTime = null;
        }

        public override string ToString()
        {
            return
                this.OriginalOccurrenceStartTime.HasValue
                    ? string.Format("[UID={0}, OriginalStart={1}]", this.Id ?? "N/A", this.OriginalOccurrenceStartTime)
                    : string.Format("[UID={0}]", this.Id ?? "<N/A>");
        }

        public override int GetHashCode()
        {
            string idStr = this.Id;
            // Hashes by Id alone, so occurrences of one series share a hash and Equals tells them
            // apart; an empty Id falls back to the struct's default hash.
            return !string.IsNullOrEmpty(idStr) ? idStr.GetHashCode() : base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is CleanGlobalObjectId && this.Equals((CleanGlobalObjectId)obj);
        }

        public bool Equals(CleanGlobalObjectId other)
        {
            if (!string.IsNullOrEmpty(this.Id) && this.Id == other.Id)
            {
                DateTime? occurrenceStartTime = this.OriginalOccurrenceStartTime;
                DateTime? otherOccurrenceStartTime = other.OriginalOccurrenceStartTime;
                if (occurrenceStartTime.HasValue != otherOccurrenceStartTime.HasValue)
                {
                    return false;
                }

                return
                    occurrenceStartTime.HasValue
                        ? occurrenceStartTime.GetValueOrDefault() == otherOccurrenceStartTime.GetValueOrDefault()
                        : true;
            }

            return false;
        }
    }
}
