/*
 * Builds a T through Activator, matching args against public and non-public instance constructors,
 * so private constructors can be used.
 */
using System;
using System.Reflection;

namespace SyreTor.Reflection
{
    public static class TypeFactory
    {
        public static T CreateInstance<T>(params object[] args)
        {
            return (T)Activator.CreateInstance(typeof(T), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);
        }
    }
}
