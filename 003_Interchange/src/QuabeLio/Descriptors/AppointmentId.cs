/*
 * Identifies an appointment, or one occurrence of a recurring one, from an application guid,
 * Outlook entry and global ids, and an optional original occurrence start. EffectiveId picks the
 * strongest available id for display and ordering. Equals and GetHashCode key only on the global
 * id when it is present and on the guid otherwise, each combined with the occurrence start. The ==
 * and != operators route to Equals, and the explicit IComparable implementation orders ids by
 * EffectiveId, with a master before its occurrences.
 */
using System;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class AppointmentId : IEquatable<AppointmentId>, IComparable<AppointmentId>
    {
        /// <summary>
        /// The application GUID assigned at the time the Outlook appointment was created. 
        /// </summary>
        public Guid ApplicationGuid { get; set; }

        /// <summary>
        /// The Outlook entry ID assigned at the time the Outlook appointment was created.
        /// </summary>
        public string EntryId { get; set; }

        /// <summary>
        /// The GlobalAppointmentId.
        /// </summary>
        public string GlobalAppointmentId { get; set; }

        /// <summary>
        /// The original starting time of an occurrence of a recurring appointment. 
        /// </summary>
        public DateTimeWithZone? OriginalOccurrenceStartTime { get; set; }

        public bool HasOutlookId
        {
            get { return !String.IsNullOrEmpty(EntryId) || !String.IsNullOrEmpty(GlobalAppointmentId); }
        }

        /// <summary>
        /// The effective outlook ID that is suitable for comparison, and for reconnecting
        /// changes
        /// </summary>
        public string EffectiveId
        {
            // Prefers GlobalAppointmentId, then EntryId, then the guid's string form; for example,
            // an empty global id with EntryId "E1" yields "E1".
            get { return HasOutlookId ? String.IsNullOrEmpty(GlobalAppointmentId) ? EntryId : GlobalAppointmentId : ApplicationGuid.ToString(); }
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as AppointmentId);
        }

        public bool Equals(AppointmentId other)
        {
            if (other == null)
            {
                return false;
            }

            // Both sides must agree on whether a global id is set; if it is, it is compared,
            // otherwise ApplicationGuid is, and EntryId never takes part. After that, both or
            // neither must carry an occurrence start, and the starts must match.
            if (   String.IsNullOrEmpty(GlobalAppointmentId) == String.IsNullOrEmpty(other.GlobalAppointmentId)
                && (!String.IsNullOrEmpty(GlobalAppointmentId) ? GlobalAppointmentId == other.GlobalAppointmentId : ApplicationGuid == other.ApplicationGuid))
            {
                var p = OriginalOccurrenceStartTime;
                var q = other.OriginalOccurrenceStartTime;
                if (p.HasValue != q.HasValue)
                {
                    return false;
                }

                return !p.HasValue ? true : p.GetValueOrDefault() == q.GetValueOrDefault();
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same fields that Equals compares, so equal ids hash alike.
            return (!String.IsNullOrEmpty(GlobalAppointmentId) ? GlobalAppointmentId.GetHashCode() : ApplicationGuid.GetHashCode())
                   ^ (OriginalOccurrenceStartTime.HasValue ? OriginalOccurrenceStartTime.GetHashCode() : 0);
        }

        public static bool operator ==(AppointmentId id1, AppointmentId id2)
        {
            // Casts to object so these null checks do not call this operator again.
            if ((object)id1 == null)
            {
                return (object)id2 == null;
            }
            if ((object)id2 == null)
            {
                return false;
            }

            return id1.Equals(id2);
        }

        public static bool operator !=(AppointmentId id1, AppointmentId id2)
        {
            return !(id1 == id2);
        }

        public override string ToString()
        {
            return this.EffectiveId + (OriginalOccurrenceStartTime.HasValue ? string.Format("({0})", this.OriginalOccurrenceStartTime) : "");
        }

        /// <summary>
        /// Reached only through IComparable&lt;AppointmentId&gt;, as in sorts that use the default
        /// comparer.
        /// </summary>
        int IComparable<AppointmentId>.CompareTo(AppointmentId other)
        {
            if (other == null) return 1;
            if (this.Equals(other)) return 0;

            if (this.EffectiveId == other.EffectiveId)
            {
                // Within one EffectiveId, an id without an occurrence start sorts before any with
                // one, and occurrences sort by start time.
                if (!OriginalOccurrenceStartTime.HasValue)
                {
                    if (other.OriginalOccurrenceStartTime.HasValue) return -1;
                    return 0;
                }
                else
                {
                    if (!other.OriginalOccurrenceStartTime.HasValue) return 1;
                    return OriginalOccurrenceStartTime.Value.CompareTo(other.OriginalOccurrenceStartTime.Value);
                }
            }

            return this.EffectiveId.CompareTo(other.EffectiveId);
        }
    }
}
