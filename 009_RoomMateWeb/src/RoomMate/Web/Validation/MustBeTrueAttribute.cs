/*
 * Passes only a boxed bool equal to true. Null, false and values of any other type all fail.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace RoomMate.Web.Validation
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
    public class MustBeTrueAttribute : ValidationAttribute
    {
        public override bool IsValid(object value)
        {
            return value != null && value is bool && (bool)value;
        }
    }
}
