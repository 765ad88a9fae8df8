/*
 * Base for checks that no other entity already holds a given property value. Strings compare
 * ignoring case under the invariant culture; other values use object.Equals. The target's Id comes
 * from its Id property by reflection and must be an int. If the target is already stored with this
 * value, one match is itself and is allowed. For example, editing room 5 named Lobby, when no
 * other room has that name, gives a count of 1 with a match on room 5, so it is unique. A new room
 * (Id 0) named lobby gives a count of 1 and fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SyreTor.Models;
using SyreTor.MvcExtensions.Validation;
using SyreTor.Reflection;

namespace RoomMate.Web.Validation
{
    public abstract class UniquePropertyValidator<T> : IUniqueValidator
    {
        public abstract string ErrorMessage { get; }

        protected abstract T GetEntityById(int id);

        protected abstract IEnumerable<T> GetEntities();

        protected abstract Accessor GetPropertyAccessor();

        public bool IsUnique(object target, object value)
        {
            if (target == null)
            {
                throw new ArgumentNullException("target");
            }

            Accessor valueProvider = GetPropertyAccessor();
            int count = GetEntities().Count(x => ValueEquals(valueProvider.GetValue(x), value));
            int id = (int)target.GetType().GetProperty("Id").GetValue(target, null);

            if (id > 0)
            {
                T entity = GetEntityById(id);
                if (ValueEquals(valueProvider.GetValue(entity), value))
                {
                    return count == 1;
                }
            }

            return count == 0;
        }

        private static bool ValueEquals(object left, object right)
        {
            var leftString = left as string;
            if (leftString == null)
            {
                return object.Equals(left, right);
            }

            // If the right side is not a string, the cast yields null and the values are unequal.
            return leftString.Equals(right as string, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
