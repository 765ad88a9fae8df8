/*
 * A marker attribute that only stores a Messages key for other code to read; nothing here
 * localizes it.
 */
using System;
using System.Linq;

namespace SyreTor.Localization
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LocalizedMessageAttribute : Attribute
    {
        public Messages Message { get; private set; }

        public LocalizedMessageAttribute(Messages message)
        {
            Message = message;
        }
    }
}
