using System;
using System.Linq;

namespace Tallerel
{
    /// <summary>A person's name split into first and last name.</summary>
    public class PersonName
    {
        public PersonName(string firstName, string lastName)
        {
            FirstName = firstName ?? string.Empty;
            LastName = lastName ?? string.Empty;
        }

        public string FirstName { get; }

        public string LastName { get; }

        public string FullName => (FirstName + " " + LastName).Trim();

        /// <summary>
        /// Splits a display name: "Last, First" as directories write it, else the last word is the last name
        /// ("Anna Maria Berg" gives "Anna Maria" and "Berg"); a single word is a first name.
        /// Fails for a blank name.
        /// </summary>
        public static bool TryParse(string value, out PersonName name)
        {
            name = null;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Runs of spaces and tabs collapse to single spaces, so the Split(' ') below yields no
            // empty words: "Anna  Maria\tBerg" becomes "Anna Maria Berg".
            var text = string.Join(" ", value.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            // Only the first comma splits: "Berg, Anna, Maria" gives last name "Berg" and first
            // name "Anna, Maria". One side may be empty, so ", Anna" gives only a first name.
            var comma = text.IndexOf(',');
            if (comma >= 0)
            {
                var last = text.Substring(0, comma).Trim();
                var first = text.Substring(comma + 1).Trim();
                // A name that is only a comma fails.
                if (last.Length == 0 && first.Length == 0)
                {
                    return false;
                }

                name = new PersonName(first, last);
                return true;
            }

            var words = text.Split(' ');
            name = words.Length == 1
                ? new PersonName(words[0], string.Empty)
                : new PersonName(string.Join(" ", words.Take(words.Length - 1)), words[words.Length - 1]);
            return true;
        }

        public override string ToString() => FullName;
    }
}
