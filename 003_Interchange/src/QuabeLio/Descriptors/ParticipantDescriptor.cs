/*
 * Holds a meeting participant's name, addresses, company and response, with two notions of
 * sameness. The type's own Equals compares all identity fields, while
 * ParticipantEmailAddressEqualityComparer matches on either address alone. Clone gives a
 * member-by-member copy for callers that change a participant without touching the original.
 */
using System;
using System.Collections.Generic;

namespace QuabeLio.Descriptors
{
    [Serializable]
    public class ParticipantDescriptor : IEquatable<ParticipantDescriptor>, ICloneable
    {
        public ParticipantDescriptor()
        {
            // New participants count as already invited unless a caller clears this flag.
            InvitationHasBeenSent = true;
        }

        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string SmtpAddress { get; set; }
        public string ExchangeAddress { get; set; }
        public string Company { get; set; }
        public ParticipantResponseType ResponseType { get; set; }
        public bool InvitationHasBeenSent { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ParticipantDescriptor);
        }

        public bool Equals(ParticipantDescriptor other)
        {
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            if (other == null)
            {
                return false;
            }

            // These five checks require each string field to be null on both sides or on neither,
            // so a null SmtpAddress never equals an empty one, even though the later ?? "" would
            // treat them alike.
            if (Firstname == null && other.Firstname != null
                || Firstname != null && other.Firstname == null)
            {
                return false;
            }
            if (Lastname == null && other.Lastname != null
                || Lastname != null && other.Lastname == null)
            {
                return false;
            }
            if (SmtpAddress == null && other.SmtpAddress != null
                || SmtpAddress != null && other.SmtpAddress == null)
            {
                return false;
            }
            if (ExchangeAddress == null && other.ExchangeAddress != null
                || ExchangeAddress != null && other.ExchangeAddress == null)
            {
                return false;
            }
            if (Company == null && other.Company != null
                || Company != null && other.Company == null)
            {
                return false;
            }

            if (Firstname == other.Firstname
                && Lastname == other.Lastname
                && Company == other.Company
                && (SmtpAddress ?? "").Equals(other.SmtpAddress ?? "", StringComparison.OrdinalIgnoreCase)
                && (ExchangeAddress ?? "").Equals(other.ExchangeAddress ?? "", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }


        public override int GetHashCode()
        {
            // Lower-casing the addresses keeps addresses that differ only in case, which Equals
            // treats as equal, on the same hash.
            return (Firstname ?? "").GetHashCode() ^
                   (Lastname ?? "").GetHashCode() ^
                   (Company ?? "").GetHashCode() ^
                   (SmtpAddress ?? "").ToLowerInvariant().GetHashCode() ^
                   (ExchangeAddress ?? "").ToLowerInvariant().GetHashCode();
        }

        public ParticipantDescriptor Clone()
        {
            // Shallow copy; every member is a string, enum or bool, so setting a field on the copy
            // leaves the original unchanged.
            return (ParticipantDescriptor)MemberwiseClone();
        }

        object ICloneable.Clone()
        {
            return Clone();
        }

    }

    /// <summary>
    /// Compares EmailAddresses and ExchangeAddresses. 
    /// </summary>
    public class ParticipantEmailAddressEqualityComparer : IEqualityComparer<ParticipantDescriptor>
    {

        /// <summary>
        /// Private constructor, so the comparer is used only through the shared Instance.
        /// </summary>
        ParticipantEmailAddressEqualityComparer() { }


        public static readonly ParticipantEmailAddressEqualityComparer Instance
            = new ParticipantEmailAddressEqualityComparer();

        public bool Equals(ParticipantDescriptor x, ParticipantDescriptor y)
        {
            // A null on either side counts as unequal, even when both are null.
            if (x == null || y == null)
            {
                return false;
            }

            // A match on the SMTP address alone is enough, ignoring case; empty addresses never
            // match, so two participants with only empty addresses are unequal.
            if (!String.IsNullOrEmpty(x.SmtpAddress) && !String.IsNullOrEmpty(y.SmtpAddress)
                && x.SmtpAddress.Equals(y.SmtpAddress, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            if (!String.IsNullOrEmpty(x.ExchangeAddress) && !String.IsNullOrEmpty(y.ExchangeAddress)
                && x.ExchangeAddress.Equals(y.ExchangeAddress, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public int GetHashCode(ParticipantDescriptor obj)
        {
            // Equality may rest on either address alone, so neither address can feed the hash.
            return 0;
        }
    }
}
